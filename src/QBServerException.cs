using System;
using System.Runtime.Serialization;
using Intuit.Spc.Foundations.Primary.Logging;

namespace Intuit.SYBEVAN.Platform.QBLanShare
{
    /// <summary>
    /// This is the base exception class for errors encountered within
    /// the QBLanShare service code.
    /// </summary>
    [Serializable]
    public class QBServerException : ApplicationException, ISerializable
    {
        private LanShareError m_serverErrorCode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The exception message.</param>
        public QBServerException( string message, LanShareError errorCode ) : base( message )
        {
            m_serverErrorCode = errorCode;
			// Every construction logs at Error, even when the exception is later rethrown or
			// wrapped, so one failure can appear more than once. If logger setup has failed, this
			// call does nothing.
			Logger.Log( SpcfLevel.Error, "["+ errorCode + "]: " + message, this );
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">The inner exception.</param>
        public QBServerException( string message, Exception inner, LanShareError errorCode ) : base( message, inner )
        {
            m_serverErrorCode = errorCode;
			Logger.Log( SpcfLevel.Error, "["+ errorCode + "]: " + message, this );
        }

        /// <summary>
        /// Error code associated with this exception.
        /// </summary>
        public LanShareError LanShareError
        {
            get
            {
                return m_serverErrorCode;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">Object encapuslating the serialized data.</param>
        /// <param name="context">Caller-specific stream context.</param>
        protected QBServerException(
            SerializationInfo info,
            StreamingContext context ) : base( info, context )
        {
            // Reads the key and int type that GetObjectData writes; the two must stay in step.
            // This constructor does not log, so a deserialized copy is not logged again.
            m_serverErrorCode = (LanShareError)info.GetInt32( "LanShareError" );
        }

        /// <summary>
        /// Keeps the error code when the exception crosses to a remote client.
        /// </summary>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            // Written as an int, so the receiving side must give each number the same
            // LanShareError meaning.
            info.AddValue( "LanShareError", (int)m_serverErrorCode );
        }

    }
}
