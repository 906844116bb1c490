namespace TelriNia {

    public partial class WiPryClarityCli {
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void WiPryDidConnectCallbackDelegateIn();
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private unsafe delegate void WiPryDataReceivedCallbackDelegateIn(float* data, int count, oscium.WiPryClarity.DataType dataType);
        public delegate void WiPryConnectedCallbackDelegateOut();
        public delegate void WiPryDataReceivedCallbackDelegateOut(System.Collections.Generic.List<float> data, WiPryClarityDataType dataType);
        /// <summary>
        /// The bands in the native DataType's order, so a native value converts by cast.
        /// </summary>
        public enum WiPryClarityDataType {
            Band2_4GHz,
            Band5GHz,
            Band6GHz,
            DualBand,
        }
        private unsafe void WiPryDataReceivedCallbackHandler(float* data, int count, oscium.WiPryClarity.DataType dataType) {
            // The native readings are copied, since the native side may reuse them after returning.
            System.Collections.Generic.List<float> readings = new System.Collections.Generic.List<float>(count);
            for (int i = 0; (i < count); i++) {
                readings.Add(data[i]);
            }
            this.raise_WiPryDataReceivedCallbackHandlerOut(readings, ((WiPryClarityDataType)(dataType)));
        }
    }
}
