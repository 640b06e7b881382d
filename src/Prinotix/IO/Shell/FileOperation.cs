namespace Prinotix.IO.Shell { public class FileOperation { } }
