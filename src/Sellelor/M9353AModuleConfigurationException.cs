/*
 * Exception type that M9353XListGenerator throws for some rejected module layouts; it offers the
 * usual message, inner-exception and serialization constructors and adds nothing else.
 */
using System;
using System.Runtime.Serialization;

namespace Sellelor
{
    [Serializable]
    public class M9353AModuleConfigurationException : Exception
    {
        public M9353AModuleConfigurationException()
        {
        }

        public M9353AModuleConfigurationException(string message) : base(message)
        {
        }

        public M9353AModuleConfigurationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected M9353AModuleConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
