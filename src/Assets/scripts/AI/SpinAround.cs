/*
 * Starts the bot spinning when the action executes and stops it when Apex terminates the action,
 * using the controller's spin methods.
 */
using Apex.AI;

namespace Server.AI
{
	public sealed class SpinAround : ActionBase, IRequireTermination
	{
		public override void Execute(IAIContext context)
		{
			var ctx = (AIContext) context;

			ctx.ai.StartSpinAround();
		}

		public void Terminate(IAIContext context)
		{
			var ctx = (AIContext) context;

			ctx.ai.StopSpinAround();
		}
	}
}
