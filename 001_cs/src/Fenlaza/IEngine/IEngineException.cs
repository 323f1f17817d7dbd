/*
 * An exception that carries a numeric engine error code next to a message built from that code.
 * Each constructor gets the general text for the code from GetMessage, may add caller detail
 * through FormatMessage, and stores the raw number. Three codes have fixed texts, and every other
 * code's text comes from Wrapper.GetErrorMsg.
 */
using System;

namespace Fenlaza.IEngine
{
	public sealed class IEngineException: Exception
	{
		private int MyNumber;

		internal IEngineException(String message, IEngineExceptionCode errcode, Exception inner): 
			base(FormatMessage(GetMessage(errcode), message), inner)
		{
            MyNumber = (int) errcode;
		}

		internal IEngineException(IEngineExceptionCode errcode, Exception inner): 
			base(GetMessage(errcode), inner)
		{
			MyNumber = (int) errcode;
		}

		/// <summary>
		/// The int overloads keep numbers that may have no enum member, such as codes returned by
		/// native calls.
		/// </summary>
		internal IEngineException(String message, int errcode):
			base(FormatMessage(GetMessage(errcode), message))
		{
			MyNumber = errcode;
		}

		internal IEngineException(String message, IEngineExceptionCode errcode):
			base(FormatMessage(GetMessage(errcode), message))
		{
			MyNumber = (int) errcode;
		}

		internal IEngineException(int errcode):
			base(GetMessage(errcode))
		{
			MyNumber = errcode;
		}

		internal IEngineException(IEngineExceptionCode errcode):
			base(GetMessage(errcode))
		{
			MyNumber = (int) errcode;
		}

		/// <summary>
		/// For example, general "Object already disposed." with specific "User" gives "Object
		/// already disposed. User.", while a null specific gives the general text alone.
		/// </summary>
		private static string FormatMessage(string general, string specific)
		{
			if (specific != null)
				return string.Format("{0} {1}.", general, specific);
			else
				return general;
		}

		public int Number
		{
			get
			{
				return MyNumber;
			}
		}

		public IEngineExceptionCode Code
		{
			get
			{
				// Number keeps the raw value, but Code reports Internal for any number not defined
				// in the enum.
				if (Enum.IsDefined(typeof(IEngineExceptionCode), (IEngineExceptionCode) MyNumber))
					return (IEngineExceptionCode) MyNumber;
				else
					return IEngineExceptionCode.Internal;
			}
		}

		/// <summary>
		/// The cast is not checked, so undefined numbers fall to the default branch of the switch.
		/// </summary>
		private static string GetMessage(int number) 
		{
			return GetMessage((IEngineExceptionCode) number);
		}

		private static string GetMessage(IEngineExceptionCode code) 
		{
			switch (code)
			{
				case IEngineExceptionCode.Disposed: 
					return "Object already disposed.";
				case IEngineExceptionCode.BoundFingerprint: 
					return "Fingerprint already bound to User object.";
				case IEngineExceptionCode.MissingDll: 
					return "One of the required DLL libraries is missing.";
				default: 
					return Wrapper.GetErrorMsg((int) code);
			}
		}
	}
}
