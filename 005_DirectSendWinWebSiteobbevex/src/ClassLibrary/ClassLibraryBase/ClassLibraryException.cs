/*
 * Defines the library's own exception type. It adds no members and passes the message, inner
 * exception or serialization data straight to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace DRABETRO.AlriLia.ClassLibrary
{
	public class ClassLibraryException : Exception, System.Runtime.Serialization.ISerializable 
	{
		public ClassLibraryException ()
		{			
		}

		public ClassLibraryException (String message) : base (message)
		{			
		}
		
		public ClassLibraryException (String message, Exception innerException) : base (message, innerException)
		{			
		}
		
		public ClassLibraryException (SerializationInfo info, StreamingContext context) : base (info, context)
		{			
		}			
	}
}
