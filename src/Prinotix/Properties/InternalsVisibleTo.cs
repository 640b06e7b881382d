using System.Runtime.CompilerServices;

// The installer (026) held its own copy of the library's internal AssetPath; it uses the library's.
[assembly: InternalsVisibleTo("Project_Manager_Setup")]
