using Autodesk.Revit.DB;
using System;

namespace RalveZo.Morphis.Utilities
{
    [Serializable()]
    public class MorphisException : Exception
    {
        /// <summary>
        /// Overrides the base message, so the parameterless constructor leaves Message null; a
        /// deserialized exception takes the base message back.
        /// </summary>
        public override string Message { get; }
        public string InnerExceptionMessage { get; }

        public MorphisException() : base() { }
        public MorphisException(string message) : base(message) => Message = message;

        public MorphisException(string message, Exception innerException) : base(message, innerException)
        {
            Message = message;
            // innerException must not be null; a null here throws NullReferenceException.
            InnerExceptionMessage = innerException.Message;
        }
        protected MorphisException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) => Message = base.Message;
    }
}
