// Stand-in for the Unity engine assembly (no Unity here): lets the other stand-ins, the host and the tests reach its internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEngine.UI")]
[assembly: InternalsVisibleTo("Plugins")]
[assembly: InternalsVisibleTo("Host")]
[assembly: InternalsVisibleTo("Tests")]
