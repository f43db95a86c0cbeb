/*
 * An exception carrying an integer server status code. Its resource message is chosen by that
 * code, and the code is kept across serialization.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using DalroVoService.Properties;

namespace DalroVoService
{
    [Serializable]
    public sealed class DacServerException : Exception
    {
        readonly int status;

        public int Status
        {
            get { return status; }
        }

        public DacServerException(int status)
            : base(GetMessage(status))
        {
            this.status = status;
        }

        /// <summary>
        /// This is the deserialization constructor; its "status" key must match the key written in
        /// GetObjectData.
        /// </summary>
        DacServerException(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            status = info.GetInt32("status");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("status", status);
        }

        static string GetMessage(int status)
        {
            // One status code has its own message, and any other code is formatted into a generic
            // message.
            if (status == 0x7D1)
            {
                return Resource.DacServerExceptionMessageForStatusCode7D1;
            }
            
            return string.Format(CultureInfo.CurrentCulture, Resource.DacServerExceptionMessageForAnyOtherStatusCode, status);
        }
    }
}
