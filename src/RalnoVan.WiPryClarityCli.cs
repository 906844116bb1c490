/*
 * Wraps one native object reached through a static raw pointer. The constructor allocates and
 * constructs it, then registers two managed callbacks with it. The public methods forward start,
 * collect, stop and end requests to it only while the pointer is set, and collection requests only
 * after the native side has reported a connection. The connect callback sets a shared flag and
 * raises a managed event, and received data is forwarded through a second event. EndCommunication
 * or Dispose destroys and frees the native object, after which the forwarding methods do nothing
 * or return false until a new instance is constructed.
 */
namespace TelriNia {

    public partial class WiPryClarityCli : System.IDisposable {
        /// <summary>
        /// These fields are static, so every instance shares one native handle, sample buffer and
        /// connection flag. Constructing a second instance replaces the handle, and disposing or
        /// ending any instance clears it for all of them.
        /// The earlier native object is ended and released before its handle is replaced.
        /// </summary>
        private static unsafe oscium.WiPryClarity* clarity;
        private static byte isConnected;
        private static unsafe void* sampleBuffer;
        /// <summary>
        /// These delegate and handler fields belong to each instance, unlike the static handle.
        /// Constructing another instance destroys the object these callbacks were registered with,
        /// so only the most recently constructed instance receives native callbacks.
        /// </summary>
        private WiPryDidConnectCallbackDelegateIn WiPryDidConnectCallbackIn;
        private WiPryDataReceivedCallbackDelegateIn WiPryDataReceivedCallbackIn;
        private WiPryConnectedCallbackDelegateOut connectedHandlers;
        private WiPryDataReceivedCallbackDelegateOut dataReceivedHandlers;
        /// <summary>
        /// Invoked from native code through the function pointer registered in the constructor. The
        /// flag is set before the event is raised, so handlers already see IsConnected return true.
        /// </summary>
        private void WiPryDidConnectCallbackHandler() {
            isConnected = 1;
            this.raise_WiPryDidConnectedCallbackHandlerOut();
        }
        public unsafe WiPryClarityCli() {
            isConnected = 0;
            // The same size argument is passed back to Delete wherever this pointer is freed.
            oscium.WiPryClarity* allocation = (oscium.WiPryClarity*)NativeModule.New(4u);
            bool constructed = false;
            oscium.WiPryClarity* instance;
            try {
                if ((allocation != null)) {
                    instance = oscium.WiPryClarity.Construct(allocation);
                }
                else {
                    // A failed allocation raises no error: clarity becomes null, no callbacks are
                    // registered, and every forwarding method then does nothing or returns false.
                    instance = null;
                }
                constructed = true;
            }
            finally {
                // If Construct throws, the raw allocation is freed here and the exception
                // propagates before ReleaseNativeResources runs, so the previous static handle
                // stays in place.
                if ((constructed == false)) {
                    NativeModule.Delete(allocation, 4u);
                }
            }
            this.ReleaseNativeResources();
            clarity = instance;
            // Both fields start null in a fresh instance, so Combine yields just the new delegate.
            this.WiPryDidConnectCallbackIn = (WiPryDidConnectCallbackDelegateIn)(System.Delegate.Combine(this.WiPryDidConnectCallbackIn, new WiPryDidConnectCallbackDelegateIn(this.WiPryDidConnectCallbackHandler)));
            this.WiPryDataReceivedCallbackIn = (WiPryDataReceivedCallbackDelegateIn)(System.Delegate.Combine(this.WiPryDataReceivedCallbackIn, new WiPryDataReceivedCallbackDelegateIn(this.WiPryDataReceivedCallbackHandler)));
            // The fields keep both delegates alive for as long as the native side may call them.
            if ((clarity != null)) {
                oscium.WiPryClarity.SetCallbacks(clarity, System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(this.WiPryDidConnectCallbackIn), System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(this.WiPryDataReceivedCallbackIn));
            }
        }
        private unsafe void ReleaseNativeResources() {
            if ((clarity != null)) {
                // Communication is ended unconditionally here, whereas EndCommunication first asks
                // whether it started.
                oscium.WiPryClarity.EndCommunication(clarity);
                oscium.WiPryClarity* current = clarity;
                if ((clarity != null)) {
                    oscium.WiPryClarity.Destruct(clarity);
                    NativeModule.Delete(current, 4u);
                }
                clarity = null;
            }
            // The shared sample buffer is freed with its own size argument and then nulled, so a
            // second release skips it.
            if ((sampleBuffer != null)) {
                NativeModule.Delete(sampleBuffer, 12u);
                sampleBuffer = null;
            }
        }
        public unsafe bool DidStartCommunication() {
            bool started;
            if ((clarity == null)) {
                started = false;
                return started;
            }
            started = oscium.WiPryClarity.DidStartCommunication(clarity);
            return started;
        }
        public unsafe bool EndCommunication() {
            bool ended = false;
            if ((clarity != null)) {
                // The result reflects only the native end call. When communication never started,
                // the object is still destroyed but false is returned.
                if (oscium.WiPryClarity.DidStartCommunication(clarity)) {
                    ended = oscium.WiPryClarity.EndCommunication(clarity);
                }
                oscium.WiPryClarity* current = clarity;
                if ((clarity != null)) {
                    oscium.WiPryClarity.Destruct(clarity);
                    NativeModule.Delete(current, 4u);
                }
                // With the handle null, later start, stop and end calls do nothing or return false
                // until another instance is constructed.
                clarity = null;
                isConnected = 0;
            }
            return ended;
        }
        /// <summary>
        /// The flag is set by the connect callback and cleared by the constructor and
        /// EndCommunication.
        /// </summary>
        public bool IsConnected() {
            return isConnected != 0;
        }
        public unsafe void StartCollect2_4GHzData() {
            // Collection starts only after the native connect callback has set the flag. Otherwise
            // the request is dropped without any error.
            if (((clarity != null) 
                        && (isConnected != 0))) {
                oscium.WiPryClarity.StartCollecting(clarity, oscium.WiPryClarity.DataType.Band2_4GHz, 0, 0, 0);
            }
        }
        public unsafe void StartCollect5GHzData() {
            if (((clarity != null) 
                        && (isConnected != 0))) {
                oscium.WiPryClarity.StartCollecting(clarity, oscium.WiPryClarity.DataType.Band5GHz, 0, 0, 0);
            }
        }
        public unsafe void StartCollect6GHzData() {
            if (((clarity != null) 
                        && (isConnected != 0))) {
                oscium.WiPryClarity.StartCollecting(clarity, oscium.WiPryClarity.DataType.Band6GHz, 0, 0, 0);
            }
        }
        public unsafe void StartCollectDualBandData() {
            if (((clarity != null) 
                        && (isConnected != 0))) {
                oscium.WiPryClarity.StartCollecting(clarity, oscium.WiPryClarity.DataType.DualBand, 0, 0, 0);
            }
        }
        /// <summary>
        /// False covers three cases: no handle, no connection reported yet, or the native stop call
        /// returned false.
        /// </summary>
        public unsafe bool StopDataCollection() {
            bool stopped = false;
            if (((clarity != null) 
                        && (isConnected != 0))) {
                stopped = oscium.WiPryClarity.StopDataCollection(clarity);
            }
            return stopped;
        }
        /// <summary>
        /// Only the disposing path releases anything. Because the handle is static, this ends and
        /// frees the native object for every instance.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                this.ReleaseNativeResources();
            }
        }
        public void Dispose() {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        public event WiPryConnectedCallbackDelegateOut WiPryDidConnectedCallbackHandlerOut {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot
            // overwrite each other's updates to the handler list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.connectedHandlers = (WiPryConnectedCallbackDelegateOut)(System.Delegate.Combine(this.connectedHandlers, value));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.connectedHandlers = (WiPryConnectedCallbackDelegateOut)(System.Delegate.Remove(this.connectedHandlers, value));
            }
        }
        protected void raise_WiPryDidConnectedCallbackHandlerOut() {
            // Copying to a local first means a handler removed on another thread between the check
            // and the call cannot cause a null invocation.
            WiPryConnectedCallbackDelegateOut handlers = this.connectedHandlers;
            if ((handlers != null)) {
                handlers.Invoke();
            }
        }
        public event WiPryDataReceivedCallbackDelegateOut WiPryDataReceivedCallbackHandlerOut {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.dataReceivedHandlers = (WiPryDataReceivedCallbackDelegateOut)(System.Delegate.Combine(this.dataReceivedHandlers, value));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.dataReceivedHandlers = (WiPryDataReceivedCallbackDelegateOut)(System.Delegate.Remove(this.dataReceivedHandlers, value));
            }
        }
        protected void raise_WiPryDataReceivedCallbackHandlerOut(
                System.Collections.Generic.List<float> data, TelriNia.WiPryClarityCli.WiPryClarityDataType dataType) {
            // The same snapshot pattern applies here. Every handler receives the same list object,
            // so a change one handler makes is visible to the handlers after it.
            WiPryDataReceivedCallbackDelegateOut handlers = this.dataReceivedHandlers;
            if ((handlers != null)) {
                handlers.Invoke(data, dataType);
            }
        }
    }
}
