using System.Runtime.CompilerServices;

// The tests reach the internal OrionLoginManager.
[assembly: InternalsVisibleTo("tests")]
