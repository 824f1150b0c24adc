/*
 * Exposes a session-based WCF service to COM clients. Each service method converts loosely typed
 * COM arguments (DBNull, single values, object arrays) into the arrays the service contract
 * expects. It then forwards the call over the channel held in com and turns the failures its
 * handlers catch into COMException; ProgramLogin instead reports connection and timeout failures
 * as a return of 0. Set_Appserver must run first to build the channel, and ProgramLogin keeps its
 * input so InicializaServer can rebuild the channel and log in again after a dropped connection.
 * Whether a method reconnects and retries once, or only reports the inactivity message, differs
 * from method to method, so check each catch block before changing one.
 */
using System;


using System.Windows;
using System.ServiceModel;
using KBiCarpeBD.ServiceReference;
using System.Runtime.InteropServices;
using ValreviaDiscovery;

namespace KBiCarpeBD
{
    /// <summary>
    /// Registered for COM under this ProgId and GUID; AutoDual exposes the public members to both
    /// late-bound and early-bound callers.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("216F7A32-EB43-4522-BBD1-DB57BEA399B4")]
    [ProgId("KBiCarpeBD.KBiCarpe")]

    public class KBiCarpe : IKBiCarpe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy; Dispose casts it to IClientChannel, so it must be a WCF channel.
        /// Set_Appserver is the only place it is assigned.
        /// </summary>
        private IKBiCarpeWCF com;
        /// <summary>
        /// Last login payload passed to ProgramLogin and replayed by InicializaServer; it stays
        /// null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; only g_Txterror is read, and
        /// only when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint last given to Set_Appserver, reused when reconnecting.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Communication and timeout failures trigger one reconnect, and only communication failures
        /// one retry; a failure in the retry is not caught here and reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object rta;
            try
            {
                rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // instead of an empty one.
                if (rta == null) return System.DBNull.Value;
                return rta;

            }
            catch (FaultException e)
            {
                // Caught before CommunicationException, its base class, so a fault raised by the
                // service is reported with its own message and never triggers a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and replays the stored login before resending the same
                // delta; a rejected login surfaces as the COMException thrown by InicializaServer.
                InicializaServer();
                rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rta == null) return System.DBNull.Value;
                return rta;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] parametros;
            object rta;

            // The service receives an empty string rather than null as command text.
            if (CommandText==null) { CommandText = ""; }

            // DBNull becomes "" and is then wrapped as a one-element array. An object[] passes
            // through unchanged, and any other value, for example the integer 5, is sent as { 5 }.
            if (Params is DBNull) { Params = ""; }
            if (Params is object[] && !(Params is DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to an empty string on success, so whatever the service writes
                // back into parametros is not returned to the COM caller.
                Params = "";
                return rta;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return rta;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and sends the request
                // again with the same arguments.
                InicializaServer();
                rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return rta;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }



        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] param;
            // Data must be DBNull or an object[]. This cast runs outside the try, so any other
            // value raises InvalidCastException directly rather than a COMException.
            if (!(Data is DBNull))
            {
                param = (object[])Data;
            }
            else
            {
                param = new object[1];
                param[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on the rebuilt channel; a failure of the retry propagates without
                // conversion.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException e)
            {
                // The fixed inactivity text, not the exception's own message, so timeouts always
                // report the session-expired wording.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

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
                // Only communication failures reconnect here; a timeout is reported with the
                // inactivity message and the current channel is kept.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }



        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData round-trips by reference, so the service's changes reach the COM
                // caller.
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
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Same pattern as AS_GetParams: communication failures reconnect and retry once,
                // and timeouts only report.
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
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }


        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                // Unlike the other DataSnap calls, no handler here reconnects or retries, and a
                // communication failure surfaces with its own message rather than the inactivity
                // text.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

     

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {

                g_data_in = p_data_in; //esto en caso de desconexión para reconectar

                // An input that is not an object[] throws InvalidCastException, which the last
                // handler turns into a COMException carrying only its message.
                object[] payload = (object[])p_data_in;

                object[] content2;
                int ret = com.ProgramLogin(payload, out content2, out p_txtError);
                p_data_out = content2;
                return ret;


            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection and timeout failures come back through the out parameters and a
                // return of 0, which the caller must check; p_data_out is then a boxed 0, not an
                // array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;

            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_content;
            // DBNull is sent as the one-element array { "" }. Any other input must be an object[],
            // and because this cast is outside the try, a wrong type throws InvalidCastException
            // directly.
            if (pDataIN is DBNull)
            {
                p_content = new object[1];
                p_content[0] = "";
            }
            else
            {
                p_content = (object[])pDataIN;
            }

            try
            {


                object[] content;
                int ret = com.Generic(p_content, out content);


                pDataOUT = content;

                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: both communication and timeout failures are reported with the
                // inactivity message, and the channel is left as it was.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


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
                // From this method on, messages join the type name and text with two spaces; the
                // DataSnap methods above join them with none.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }


        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Like BuscarFechaServidor, this never reconnects; a dropped channel stays until
                // Set_Appserver or a reconnecting method replaces it.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                // The cast sits inside the try, so a wrong argument type becomes a COMException
                // prefixed with InvalidCastException's type name.
                object[] pDataIn = (object[])pArrPrograma;

                object[] content;

                com.BuscarPathProgramaArreglo(pDataIn, pStParams, pStTipUsua, pStCodUsua, out content);

                pDataOUT = content;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                object[] pDataIn = (object[])pDataIN;
                // The service's integer result is passed straight through to the COM caller.
                return com.GenerarRMT(pDataIn);
              

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                // Throws for a non-array input in the same way as GenerarRMT; nothing is returned
                // on success.
                com.AsignaEmpresa(pDataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }



        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
          

                object[] pDataIn = (object[])pDataIN;

                object[] content;
                int ret = com.EjecutarSQL(pDataIn, out content, out pStError);

                pDataOUT = content;
                return ret;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Both communication and timeout failures reconnect and run the statement again
                // with the same input. The cast is repeated because variables declared in the try
                // block are out of scope here.
                InicializaServer();
                object[] pDataIn = (object[])pDataIN;
                object[] content;
                int ret = com.EjecutarSQL(pDataIn, out content, out pStError);

                pDataOUT = content;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataIn = (object[])pDataIN;
                object[] content;
                int ret = com.EjecutarSQL(pDataIn, out content, out pStError);

                pDataOUT = content;
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }




        #region Auxiliares


        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Rebuilds the channel from the stored endpoint, then replays the last login so that the
        /// new session exists before the caller retries its request.
        /// </summary>
        private void InicializaServer()
        {

            // Set_Appserver disposes the old channel first, aborting it if it has faulted.
            Set_Appserver(g_servidor, g_puerto);

            int retorno = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // Only a return of 1 counts as a failed login. The 0 that ProgramLogin returns after a
            // connection or timeout failure passes through, and the caller's retry then runs on
            // the new channel.
            if (retorno == 1)
            {
                throw new COMException(g_Txterror);

            }
        }
        #endregion

        /// <summary>
        /// Must be called before any other member; each call releases the previous channel and
        /// replaces it.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            // On the first call com is still null, so Dispose does nothing.
            Dispose();
            g_servidor = servidor;
            g_puerto = puerto;
            // Built from host and port by ServiceWrapper; later reconnects pass the same stored
            // values.
            com = new ServiceWrapper<IKBiCarpeWCF>(servidor, puerto).Channel;

        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel must be aborted because closing it throws; otherwise Close
                // shuts it down gracefully. com keeps the closed channel, so calls made after
                // Dispose fail until Set_Appserver runs again.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }


}
