/*
 * Exposes a WCF session to COM clients: each call is forwarded to an IProgramService channel, and
 * failures come back as COMException. Set_Appserver builds the channel and keeps its address and
 * service name. ProgramLogin keeps the last login input, and InicializaServer replays both to open
 * a fresh channel and log in again. AS_GetRecords, AS_ApplyUpdates, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL reconnect and retry once after
 * a CommunicationException, and AS_GetRecords does the same after a timeout. Dispose closes the
 * channel, or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using KGnProgrBD.ServiceReference;
using System.ServiceModel;

namespace KGnProgrBD
{
    /// <summary>
    /// One object carries both the AS_* provider calls of Midas.IAppServer and the IKGnProgr calls,
    /// so all of them share the single session-bound channel held in com.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("100B01F2-3B3D-415E-AE14-2D0157510716"), ProgId("KGnProgrBD.KGnProgr")]
    public class KGnProgr : IKGnProgr, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Appended after the exception type name whenever a communication failure or timeout is
        /// reported instead of retried, so the COM caller sees an inactivity message rather than
        /// the WCF text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KGnProgr()
        {
            
        }

        /// <summary>
        /// Null until Set_Appserver runs. Until then, every forwarding call fails inside its try
        /// and leaves as a COMException built from the catch-all clause.
        /// </summary>
        private IProgramService com;
        /// <summary>
        /// Last input passed to ProgramLogin, stored before the remote call so InicializaServer can
        /// replay it even when that call did not succeed.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Kept with g_serviceName only so InicializaServer can rebuild the channel with the same
        /// endpoint.
        /// </summary>
        string g_baseAddress;
        string g_serviceName;


        /// <summary>
        /// Reconnects and logs in again. The order matters, because the login has to run on the new
        /// channel. ProgramLogin reports connection and timeout failures as 0, so those do not
        /// raise here, and the caller's retry then runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_baseAddress, g_serviceName);

            // A result of 1 is the only failure code checked. g_Txterror then holds the server's
            // error text, which becomes the COMException message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }



        /// <summary>
        /// Replaces the channel reference each time it is called. The earlier channel is aborted
        /// first, so its connection is released.
        /// </summary>
        public void Set_Appserver(System.String valueA, System.String valueB)
        {
            // Stored before the channel is built, so a later reconnect targets the most recent
            // endpoint.
            g_baseAddress = valueA;
            g_serviceName = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Only the wrapper's Channel is kept. Set_Appserver and Dispose cast it to
            // IClientChannel to abort or close it.
            com = new KactusDiscovery.ServiceWrapper<IProgramService>(
                         valueA, valueB
                     ).Channel;

        }


        /// <summary>
        /// Retornar un conjunto de registros
        /// </summary>


        public object AS_GetRecords(System.String ProviderName, System.Int32 Count, out System.Int32 RecsOut, System.Int32 Options, System.String CommandText, ref object Params, ref object OwnerData)
        {
            object resultado;

            // Null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A null variant (DBNull) becomes an empty string, so below it is wrapped into a
            // one-element array { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] ParamsObj;

            // The contract takes object[] by ref, so any scalar is wrapped. For example, Params =
            // 5 is sent as { 5 }, while an array is passed through unchanged.
            if (Params is object[])
            {
                ParamsObj = (object[])Params;
            }
            else
            {
                ParamsObj = new object[1];
                ParamsObj[0] = Params;
            }


            try
            {
                // Whatever the server writes back into ParamsObj is not copied to Params. The
                // caller gets an empty string in Params after each successful call.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsObj, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once. A second failure raised inside this catch block is not
                // handled by the later catch clauses, so it leaves as the raw WCF exception.
                // InicializaServer may also throw its own COMException.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsObj, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_* calls, a timeout here is also retried after reconnecting.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsObj, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, for example
                // "System.InvalidCastException" directly followed by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }


        /// <summary>
        /// Aplicar actualizaciones desde el cliente
        /// </summary>
        public object AS_ApplyUpdates(System.String ProviderName, object Delta, System.Int32 MaxErrors, out System.Int32 ErrorCount, ref object OwnerData)
        {
            object resultado;

            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is turned into DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                // Retried once after reconnecting. The out and ref arguments are rewritten by the
                // second call.
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;


            }
            catch (TimeoutException v)
            {
                // The server may already have applied the delta, so a timeout is not retried.
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Petición del cliente al Modulo 
        /// </summary>
        public object AS_DataRequest(System.String ProviderName, object Data)
        {



            object[] DataObj;


            // Any value other than DBNull is cast to object[] before the try block. A value of
            // another type therefore raises InvalidCastException unwrapped, not as a COMException,
            // and a null reference is passed on as a null array.
            if (!(Data is DBNull))
            {
                DataObj = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array { "" }, the same as in AS_GetRecords.
                DataObj = new object[1];
                DataObj[0] = "";
            }



            try
            {
                return com.AS_DataRequest(ProviderName, DataObj);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // One retry on the rebuilt channel. A timeout is not retried here, unlike in
                // AS_GetRecords.
                return com.AS_DataRequest(ProviderName, DataObj);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same reconnect-once pattern as the other read calls, with no arguments to adapt.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// OwnerData is passed by ref, so whatever the server returns in it reaches the COM caller,
        /// including after a retry.
        /// </summary>
        public object AS_GetParams(System.String ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// RequestType and Row are forwarded as they are, and only a communication failure triggers
        /// the single reconnect and retry.
        /// </summary>
        public object AS_RowRequest(System.String ProviderName, object Row, System.Int32 RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Ejecutar una sentencia SQL en el servidor, y opcionalmente retornar un mensaje
        /// </summary>
        public void AS_Execute(System.String ProviderName, System.String CommandText, ref object Params, ref object OwnerData)
        {
            // No reconnect here, even on a communication failure. Each error, including
            // CommunicationException, is passed back as a COMException.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Only the message is used, without the inactivity text that the other non-retried
                // calls add.
                throw new COMException(e.Message);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Called directly by clients and also by InicializaServer during reconnects. Connection
        /// problems are reported through the return value instead of an exception.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved first, so a failed attempt still leaves the input available for
                // InicializaServer to replay.
                g_data_in = p_data_in;
                object[] pDataOUT;
                // The cast is inside the try, so non-array input becomes a COMException carrying
                // only the cast error's message.
                int resultado = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure yields 0, a boxed integer in p_data_out, and the
                // exception text. InicializaServer treats 0 as success because it only checks for
                // 1.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException v)
            {
                p_data_out = 0;
                p_txtError = v.Message;
                return 0;
            }

            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pObject;
            // DBNull is sent as { "" }. The cast in the else branch runs before the try, so a
            // non-array value raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                pObject = new object[1];
                pObject[0] = "";
            }
            else
            {
                pObject = (object[])pDataIN;
            }

            try
            {

                object[] pArrayObject;
                int resultado = com.Generic(pObject, out pArrayObject);
                pDataOUT = pArrayObject;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Not retried. A lost connection is reported with the type name followed by the
                // inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Returns the server's date and time. Error messages here join the type name and text with
        /// two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException v)
            {                
                throw new COMException(v.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }





        /// <summary>
        /// Fire-and-forget call with the same no-retry mapping as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }





        /// <summary>
        /// The array cast is inside the try, so a wrong input type becomes a COMException with the
        /// type name and message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrayObject;
                // The service fills pArrayObject, which is handed back as pDataOUT only when the
                // call succeeds.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pArrayObject);
                pDataOUT = pArrayObject;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }



        /// <summary>
        /// Returns the server's integer result. The cast and all failures follow the no-retry
        /// pattern.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException v)
            {
                throw new COMException(v.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// No result is returned. Failures are mapped the same way as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {  throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException v)
            {  throw new COMException(v.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The SQL call reconnects and retries once on communication failures.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrayObject;
                // The cast sits inside the try, so an InvalidCastException reaches the catch-all
                // clause and becomes a COMException.
                int resultado = com.EjecutarSQL((object[])pDataIN, out pArrayObject, out pStError);
                pDataOUT = pArrayObject;

                return resultado;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, the statement is sent once more, and pDataOUT and pStError
                // come from that second call.
                InicializaServer();

                object[] pArrayObject;
                int resultado = com.EjecutarSQL((object[])pDataIN, out pArrayObject, out pStError);
                pDataOUT = pArrayObject;
                return resultado;
            }
            catch (TimeoutException v)
            {
                // The server may already have run the statement, so a timeout is not retried.
                throw new COMException(v.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName +"  "+e.Message);
            }
        }



        /// <summary>
        /// Tears down the channel. WCF refuses Close on a faulted channel, so a faulted one is
        /// aborted instead and the method returns early.
        /// </summary>
        public void Dispose()
        {

            if (com != null)
            {
                // Close would throw for a faulted channel, so only Abort is used in that state.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();

            }
        }



    }

}
