using System;
using Lanteno.Utils.Enums;

namespace Lanteno.Utils.LoggingCore
{
    /// <summary>
    /// Marks a method with what is logged about its calls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class LantenoMethodLoggerAttribute : Attribute
    {
        public LantenoMethodLoggerAttribute(LogTypeEnum logType)
        {
            LogType = logType;
        }

        /// <summary>
        /// What is logged about the calls of the method.
        /// </summary>
        public LogTypeEnum LogType { get; private set; }
    }
}
