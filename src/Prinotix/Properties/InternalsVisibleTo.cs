using System.Runtime.CompilerServices;

// The installer uses the library's internal AssetPath.
[assembly: InternalsVisibleTo("Project_Manager_Setup")]
// The tests drive the main window through its own members, as the host and the commands do.
[assembly: InternalsVisibleTo("Prinotix.Tests")]
