using System.Runtime.CompilerServices;

// The tests drive the (internal) state machine as Launcher.exe runs it.
[assembly: InternalsVisibleTo("Lorlerix.Tests")]
