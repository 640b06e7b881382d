using System.ComponentModel;

namespace Prinotix.Drawing
{
    public static class BVHErrorCodes
    {
        /// <summary>
        /// File and system error codes, numbered 1 to 40 without gaps, so any integer from 1 to 40
        /// passed to the exception lands in this enum. Each value must match the number the native
        /// renderer reports, and renumbering one changes which message a given code produces.
        /// EDEADLK and EDEADLOCK have distinct values here, 33 and 34, so each code resolves to its
        /// own member and its own description. The summaries and the Description strings are worded
        /// independently of each other. Only the Description text reaches Message, so edits aimed
        /// at users belong in the attribute, not in the summary. STRUNCATE, at 40, closes the
        /// range. A new code placed above 40 must stay below 100, or it would shadow a BvhSpec
        /// code, because FileOpen is tested first.
        /// </summary>
        public enum FileOpen
        {
            /// <summary>
            /// Operation not permitted
            /// </summary>
            [Description("Operation not allowed")]
            EPERM = 1,
            /// <summary>
            /// No such file or directory
            /// </summary>
            [Description("Missing such file or directory")]
            ENOENT = 2,
            /// <summary>
            /// No such process
            /// </summary>
            [Description("There is no such process")]
            ESRCH = 3,
            /// <summary>
            /// Interrupted function
            /// </summary>
            [Description("Interrupted function")]
            EINTR = 4,
            /// <summary>
            /// I/O error
            /// </summary>
            [Description("I/O error")]
            EIO = 5,
            /// <summary>
            /// No such device or address
            /// </summary>
            [Description("Missing such device or address")]
            ENXIO = 6,
            /// <summary>
            /// Argument list too long
            /// </summary>
            [Description("The argument list is too long")]
            E2BIG = 7,
            /// <summary>
            /// Exec format error
            /// </summary>
            [Description("Format error exec")]
            ENOEXEC = 8,
            /// <summary>
            /// Bad file number
            /// </summary>
            [Description("Invalid file number")]
            EBADF = 9,
            /// <summary>
            /// No spawned processes
            /// </summary>
            [Description("No generated processes")]
            ECHILD = 10,
            /// <summary>
            /// Operation would block or not enough memory or maximum nesting level reached
            /// </summary>
            [Description("There are no more processes or insufficient memory, or the maximum level of nesting is reached")]
            EAGAIN = 11,
            /// <summary>
            /// Not enough memory
            /// </summary>
            [Description("Not enough memory")]
            ENOMEM = 12,
            /// <summary>
            /// Permission denied
            /// </summary>
            [Description("Permission denied")]
            EACCES = 13,
            /// <summary>
            /// Bad address
            /// </summary>
            [Description("Wrong address")]
            EFAULT = 14,
            /// <summary>
            /// Device or resource busy
            /// </summary>
            [Description("Device or resource is busy")]
            EBUSY = 15,
            /// <summary>
            /// File exists
            /// </summary>
            [Description("File exists")]
            EEXIST = 16,
            /// <summary>
            /// Cross-device link.
            /// </summary>
            [Description("Link to another device")]
            EXDEV = 17,
            /// <summary>
            /// No such device
            /// </summary>
            [Description("No such device")]
            ENODEV = 18,
            /// <summary>
            /// Not a directory
            /// </summary>
            [Description("Not a directory")]
            ENOTDIR = 19,
            /// <summary>
            /// Is a directory
            /// </summary>
            [Description("Is a directory")]
            EISDIR = 20,
            /// <summary>
            /// Invalid argument
            /// </summary>
            [Description("Invalid argument")]
            EINVAL = 21,
            /// <summary>
            /// Too many files open in system
            /// </summary>
            [Description("Too many files are open in the system")]
            ENFILE = 22,
            /// <summary>
            /// Too many open files
            /// </summary>
            [Description("Too many open files")]
            EMFILE = 23,
            /// <summary>
            /// Inappropriate I/O control operation
            /// </summary>
            [Description("Inadequate I/O control operation")]
            ENOTTY = 24,
            /// <summary>
            /// File too large
            /// </summary>
            [Description("File too large")]
            EFBIG = 25,
            /// <summary>
            /// No space left on device
            /// </summary>
            [Description("No space left on device")]
            ENOSPC = 26,
            /// <summary>
            /// Invalid seek
            /// </summary>
            [Description("Invalid search")]
            ESPIPE = 27,
            /// <summary>
            /// Read-only file system
            /// </summary>
            [Description("The file system is read-only")]
            EROFS = 28,
            /// <summary>
            /// Too many links
            /// </summary>
            [Description("Too many links")]
            EMLINK = 29,
            /// <summary>
            /// Broken pipe
            /// </summary>
            [Description("Channel violated")]
            EPIPE = 30,
            /// <summary>
            /// Math argument
            /// </summary>
            [Description("Mathematical argument")]
            EDOM = 31,
            /// <summary>
            /// Result too large
            /// </summary>
            [Description("The result is too big")]
            ERANGE = 32,
            /// <summary>
            /// Resource deadlock would occur
            /// </summary>
            [Description("There may be a deadlock of resources")]
            EDEADLK = 33,
            /// <summary>
            /// Same as EDEADLK for compatibility with older Microsoft C versions
            /// </summary>
            [Description("Similar to EDEADLK for compatibility with previous versions of Microsoft C")]
            EDEADLOCK = 34,
            /// <summary>
            /// Filename too long
            /// </summary>
            [Description("File name is too long")]
            ENAMETOOLONG = 35,
            /// <summary>
            /// No locks available
            /// </summary>
            [Description("No lock available")]
            ENOLCK = 36,
            /// <summary>
            /// Function not supported
            /// </summary>
            [Description("Function not supported")]
            ENOSYS = 37,
            /// <summary>
            /// Directory not empty
            /// </summary>
            [Description("The directory is not empty")]
            ENOTEMPTY = 38,
            /// <summary>
            /// Illegal byte sequence
            /// </summary>
            [Description("Invalid Byte Sequence")]
            EILSEQ = 39,
            /// <summary>
            /// String was truncated
            /// </summary>
            [Description("The line was trimmed")]
            STRUNCATE = 40
        }

        /// <summary>
        /// Bvh specific error codes
        /// </summary>
        public enum BvhSpec
        {
            /// <summary>
            /// Unknown error
            /// </summary>
            [Description("Unknown Bvh Error")]
            UNKNOWN = (-2),
            /// <summary>
            /// Bad BVH file contents
            /// </summary>
            [Description("Not corrective contents of the BVH file")]
            FDATAERROR = 100,
            /// <summary>
            /// Attempt to read at end of file
            /// </summary>
            [Description("Attempt to read at the end of the file")]
            RAFTEREND,
            /// <summary>
            /// Null pointer to string passed as a parameter
            /// </summary>
            [Description("Parameters passed a null pointer to a string")]
            NULLPSTR,
            /// <summary>
            /// A frame size less than one is requested in the parameters
            /// </summary>
            [Description("In the parameters, the frame size is less than one")]
            ZEROFRSIZE,
            /// <summary>
            /// A negative number of frames is requested in the parameters
            /// </summary>
            [Description("In the parameters, a negative number of frames was requested")] 
            NEGATIVEFR,
            /// <summary>
            /// Not enough memory to allocate under the BVH object
            /// </summary>
            [Description("There is not enough memory to allocate under the BVH object")]
            NOTBVHMEM,
            /// <summary>
            /// Error initializing GLUT library
            /// </summary>
            [Description("Error initializing the GLUT library")]
            GTINITERR,
            /// <summary>
            /// Error creating GLUT window
            /// </summary>
            [Description("Error creating GLUT window")]
            GTCRTWIND,
            /// <summary>
            /// Error getting GLUT window handle
            /// </summary>
            [Description("Failed to get GLUT window descriptor")]
            HWINDERR,
            /// <summary>
            /// Not enough memory for one frame buffer
            /// </summary>
            [Description("There is not enough memory for one frame buffer")]
            NOTSGFRAM,
            /// <summary>
            /// Not enough memory for multiframe buffer
            /// </summary>
            [Description("Not enough memory for multi-frame buffer")]
            NOTMTFRAM,
            /// <summary>
            /// The calculated bitmap size is less than zero 
            /// </summary>
            [Description("The calculated size of the bitmap is less than zero")]
            INVALBTMP,
            /// <summary>
            /// The filename is an empty string
            /// </summary>
            [Description("Filename is an empty string")]
            EMPTYFNAME,
            /// <summary>
            /// A null HDC pointer to the display plane is passed
            /// </summary>
            [Description("A null HDC pointer to the display plane is transmitted")]
            HDCNULL,
            /// <summary>
            /// No X Y Z data point
            /// </summary>
            [Description("No data for X Y Z of point")]
            XYZERROR,

        }

        /// <summary>
        /// Graphics-library error codes, using the hexadecimal values of the OpenGL error
        /// constants. GL_NO_ERROR is 0, so a zero code is reported through this enum. The others
        /// run from 0x0500 to 0x0505, which is 1280 to 1285 in decimal, well clear of the FileOpen
        /// and BvhSpec ranges. This enum is tested last, so a code defined both here and in an
        /// earlier enum would never resolve to the OpenGL member. These values must keep matching
        /// the OpenGL constants, because the native renderer passes them through unchanged as
        /// integers, and a mismatch would send such codes to BvhSpec.UNKNOWN.
        /// </summary>
        public enum OpenGLSpec
        {
            /// <summary>
            /// No error has been recorded. The value of this symbolic constant is guaranteed to be 0.
            /// </summary>
            [Description("No error has been recorded. The value of this symbolic constant is guaranteed to be 0.")]
            GL_NO_ERROR = 0x0000,
            /// <summary>
            /// An unacceptable value is specified for an enumerated argument. The offending command is ignored and has no other side effect than to set the error flag.
            /// </summary>

            [Description("An unacceptable value is specified for an enumerated argument. The offending command is ignored and has no other side effect than to set the error flag.")]
            GL_INVALID_ENUM = 0x0500,
            /// <summary>   
            /// A numeric argument is out of range. The offending command is ignored and has no other side effect than to set the error flag.
            /// </summary>
            [Description("A numeric argument is out of range. The offending command is ignored and has no other side effect than to set the error flag.")]
            GL_INVALID_VALUE = 0x0501,
            /// <summary>
            /// The specified operation is not allowed in the current state. The offending command is ignored and has no other side effect than to set the error flag.
            /// </summary>
            [Description("The specified operation is not allowed in the current state. The offending command is ignored and has no other side effect than to set the error flag.")]
            GL_INVALID_OPERATION = 0x0502,
            /// <summary>
            /// This command would cause a stack overflow. The offending command is ignored and has no other side effect than to set the error flag.
            /// </summary>
            [Description("This command would cause a stack overflow. The offending command is ignored and has no other side effect than to set the error flag.")]
            GL_STACK_OVERFLOW = 0x0503,
            /// <summary>
            /// This command would cause a stack underflow. The offending command is ignored and has no other side effect than to set the error flag.
            /// </summary>
            [Description("This command would cause a stack underflow. The offending command is ignored and has no other side effect than to set the error flag.")]
            GL_STACK_UNDERFLOW = 0x0504,
            /// <summary>
            /// There is not enough memory left to execute the command. The state of the GL is undefined, except for the state of the error flags, after this error is recorded.
            /// </summary>
            [Description("There is not enough memory left to execute the command. The state of the GL is undefined, except for the state of the error flags, after this error is recorded.")]
            GL_OUT_OF_MEMORY = 0x0505
        }
    }
}
