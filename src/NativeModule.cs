namespace TelriNia {

    /// <summary>
    /// The module's operator new and sized operator delete, on unmanaged memory.
    /// </summary>
    internal static unsafe class NativeModule {
        internal static void* New(uint size) {
            return System.Runtime.InteropServices.NativeMemory.Alloc(size);
        }
        internal static void Delete(void* pointer, uint size) {
            System.Runtime.InteropServices.NativeMemory.Free(pointer);
        }
    }
}
