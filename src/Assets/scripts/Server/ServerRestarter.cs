/*
 * Schedules a machine reboot. On enable, a background thread sleeps until the configured days and
 * hour have passed. It then runs a bash command that types a reboot command into window 0 of the
 * screen session named restart, and reads until the output ends. Exceptions are logged. Being a
 * background thread, it does not keep the process alive, and OnApplicationQuit waits at most one
 * second for it.
 */
using System;
using System.Diagnostics;  
using System.Threading;  
using Common;
using UnityEngine;

namespace Server
{
    public sealed class ServerRestarter : MonoBehaviour
	{
        Thread _thread;
        [Range(0, 12), Tooltip("The amount of days the server should be running.")] [SerializeField] int _days = 2;
        [Range(0, 23), Tooltip("Which hour of the day the server should be restarting (24-clock).")] [SerializeField] int _restartHour = 5;

        void OnEnable()
        {
            _thread = new Thread(RestartServerProcess);  
            _thread.IsBackground = true;  
            _thread.Start();
        }

        void OnApplicationQuit()
        {
            _thread.Join(1000);
            _thread = null;
        }
 
        TimeSpan TimeUntilRestart()
        {
            // The current minutes are ignored and the hours term can exceed 23, which TimeSpan
            // rolls into days. At 14:40 with the defaults (2 days, hour 5) the wait is 2 days 15
            // hours, ending at 05:40.
            return new TimeSpan(_days, 24 - DateTime.Now.Hour + _restartHour, 0, 0);
        }

        void RestartServerProcess() 
        {  
            try
            {
                Thread.Sleep(TimeUntilRestart());

                string command = "screen -S restart -p 0 -X stuff 'sudo reboot\n'";
                
                //Set it up  
                var proc = new Process  
                {  
                    StartInfo = new ProcessStartInfo  
                    {  
                        FileName = "/bin/bash",  
                        Arguments = "-c \" " + command + " \"",  
                        UseShellExecute = false,  
                        RedirectStandardOutput = true  
                    }  
                };

                proc.Start();
                while (!proc.StandardOutput.EndOfStream)
                {
                }
            }
            catch(Exception e) 
            {  
                Helpers.DebugError("RESTARTER:: ERROR == " + e.ToString());
            }  
        }
	}
}
