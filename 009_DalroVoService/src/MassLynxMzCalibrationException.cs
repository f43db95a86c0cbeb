/*
 * Declares a serializable exception type that adds no data of its own and only forwards an
 * optional message and inner exception to Exception.
 */
using System;

namespace DalroVoService
{
    [Serializable]
    public class MassLynxMzCalibrationException : Exception
    {
        public MassLynxMzCalibrationException() { }
        public MassLynxMzCalibrationException(string message) : base(message) { }
        public MassLynxMzCalibrationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores the exception from serialized data, which is used together with the
        /// [Serializable] attribute.
        /// </summary>
        protected MassLynxMzCalibrationException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

    }
}
