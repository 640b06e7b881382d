namespace Prinotix.IO
{
    public static class DriveExtensions
    {
        /// <summary>The kind of drive the path lies on (<see cref="Shares.Drive.GetDriveType"/>).</summary>
        public static Shares.Drive.Type GetDriveType(this string path) => Shares.Drive.GetDriveType(path);
    }
}
