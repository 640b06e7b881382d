/*
 * Wraps an integer error code in an exception that records the file name, resolves the code
 * against the three BVHErrorCodes enums and builds its message from the matched value's
 * description.
 */
using Prinotix.Classes.Extensions;
using System;
using System.Runtime.Serialization;

namespace Prinotix.Drawing
{
    [Serializable]
    public class BvhException: Exception
    {
        public string FileName { get; set; }
        public Enum EnumValue { get; set; }

        public override string Message { get; }

        public BvhException(int errorCode, string fileName)
        {
            this.FileName = fileName;
            // The enums are tried in order and the first defined match wins: 1281 (0x0501) misses
            // FileOpen and BvhSpec and becomes GL_INVALID_VALUE, while 50 matches none and falls
            // back to UNKNOWN.
            if (Enum.IsDefined(typeof(BVHErrorCodes.FileOpen), errorCode))
            {
                this.EnumValue = (BVHErrorCodes.FileOpen)errorCode;
            }
            else if (Enum.IsDefined(typeof(BVHErrorCodes.BvhSpec), errorCode))
            {
                this.EnumValue = (BVHErrorCodes.BvhSpec)errorCode;
            }
            else if (Enum.IsDefined(typeof(BVHErrorCodes.OpenGLSpec), errorCode))
            {
                this.EnumValue = (BVHErrorCodes.OpenGLSpec)errorCode;
            }
            else
            {
                this.EnumValue = BVHErrorCodes.BvhSpec.UNKNOWN;
            }
            this.Message = EnumValue.GetDescription();
        }
        protected BvhException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context)
        {
        }
    }
}
