/*
 * Defines the exception for a failed cross-sectional area calibration, with message,
 * message-plus-inner-exception and serialization constructors, each passing its arguments straight
 * to the Exception base.
 */
using System;
using System.Runtime.Serialization;

namespace DalroVoService {

	/// <summary>
	/// Thrown when calibrating a DTCS instrument fails.
	/// </summary>
	[Serializable]
	public class CrossSectionalAreaCalibrationFailedException : Exception {
		public CrossSectionalAreaCalibrationFailedException(string message) : base(message) {}
		public CrossSectionalAreaCalibrationFailedException(string message, Exception innerException) : base(message, innerException) {}
		protected CrossSectionalAreaCalibrationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
