using System.Runtime.CompilerServices;

// The installer held its own copy of the library's internal AssetPath; it uses the library's.
[assembly: InternalsVisibleTo("Project_Manager_Setup")]
// The tests drive the main window through its own members, as the host and the commands do.
[assembly: InternalsVisibleTo("Prinotix.Tests")]
