/*
 * An ArgumentException subtype that OrderedPeakModelList.Add throws when a model's m/z is not
 * above the previous one; every constructor, including the serialization one, passes straight to
 * the base.
 */
namespace DalroVoService
{
	using System;
	using System.Runtime.Serialization;
	
	[Serializable]
	public class MZOrderArgumentException : ArgumentException
	{
		public MZOrderArgumentException()
		{
		}
		
		public MZOrderArgumentException(string message)
			: base(
				message)
		{
		}
		
		public MZOrderArgumentException(string message, Exception inner)
			: base(
				message, inner)
		{
		}
		
		protected MZOrderArgumentException(SerializationInfo info, StreamingContext context)
			: base(
				info, 
				context)
		{
		}
	}
}
