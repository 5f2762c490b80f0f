using System;
using System.Runtime.Serialization;

namespace RalveZo.Revit.Exceptions
{
    [Serializable]
    public class RalveZoRevitException : Exception
    {
        /// <summary>
        /// Message is overridden with a stored value; the parameterless constructor leaves it null,
        /// and the serialization constructor takes the base message back.
        /// </summary>
        public override string Message { get; }
        public string InnerExceptionMessage { get; }

        public RalveZoRevitException() { }

        public RalveZoRevitException(string message) : base(message) 
        {
            this.Message = message;
        }

        public RalveZoRevitException(string message, Exception innerException) : base(message, innerException)
        {
            this.Message = message;
            // innerException must be non-null, or this throws.
            this.InnerExceptionMessage = innerException.Message;
        }

        protected RalveZoRevitException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.Message = base.Message;
        }
    }
}
