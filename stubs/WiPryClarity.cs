// A stand-in for the analyser's native library, which can't be had here. It behaves as one attached
// analyser: it connects when communication starts and, while collecting, sends noise-floor sweeps.
using System;
using System.Collections.Generic;
using System.Threading;

namespace oscium {

    public unsafe struct WiPryClarity {
        public enum DataType { Band2_4GHz, Band5GHz, Band6GHz, DualBand }

        // The object's 4 bytes hold the key of its state below.
        private int id;

        private sealed class Device {
            public nint Connected, DataReceived;
            public bool Open, Collecting, Sweeping;
            public int SweepThread;
            public DataType Band;
            public Timer? Timer;
        }

        private static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();
        private static int lastId;

        private static Device Of(WiPryClarity* self) {
            lock (devices) {
                return devices[self->id];
            }
        }

        public static WiPryClarity* Construct(WiPryClarity* self) {
            lock (devices) {
                self->id = ++lastId;
                devices[self->id] = new Device();
            }
            return self;
        }

        public static void Destruct(WiPryClarity* self) {
            EndCommunication(self);
            lock (devices) {
                devices.Remove(self->id);
            }
        }

        public static void SetCallbacks(WiPryClarity* self, nint connected, nint dataReceived) {
            Device device = Of(self);
            lock (device) {
                device.Connected = connected;
                device.DataReceived = dataReceived;
            }
        }

        public static bool DidStartCommunication(WiPryClarity* self) {
            Device device = Of(self);
            nint connected;
            lock (device) {
                if (device.Open) {
                    return true;
                }
                device.Open = true;
                connected = device.Connected;
            }
            if (connected != 0) {
                ((delegate* unmanaged[Cdecl]<void>)connected)();
            }
            return true;
        }

        public static bool EndCommunication(WiPryClarity* self) {
            Device device = Of(self);
            lock (device) {
                bool wasOpen = device.Open;
                device.Open = false;
                Stop(device);
                return wasOpen;
            }
        }

        // The three ints are taken and given no meaning.
        public static void StartCollecting(WiPryClarity* self, DataType band, int first, int second, int third) {
            Device device = Of(self);
            lock (device) {
                if (device.Open) {
                    device.Band = band;
                    device.Collecting = true;
                    device.Timer ??= new Timer(_ => Sweep(device), null, 0, 100);
                }
            }
        }

        public static bool StopDataCollection(WiPryClarity* self) {
            Device device = Of(self);
            lock (device) {
                return Stop(device);
            }
        }

        // Called under the device's lock. A sweep in progress on another thread finishes first; one on
        // this thread is the caller itself, called back from inside the sweep.
        private static bool Stop(Device device) {
            bool wasCollecting = device.Collecting;
            device.Collecting = false;
            device.Timer?.Dispose();
            device.Timer = null;
            while (device.Sweeping && device.SweepThread != Environment.CurrentManagedThreadId) {
                Monitor.Wait(device);
            }
            return wasCollecting;
        }

        private static void Sweep(Device device) {
            DataType band;
            nint dataReceived;
            lock (device) {
                if (!device.Collecting || device.Sweeping) {
                    return;
                }
                device.Sweeping = true;
                device.SweepThread = Environment.CurrentManagedThreadId;
                band = device.Band;
                dataReceived = device.DataReceived;
            }
            float[] readings = new float[Readings(band)];
            for (int i = 0; i < readings.Length; i++) {
                readings[i] = -95f + (Random.Shared.NextSingle() - 0.5f) * 6f;
            }
            if (dataReceived != 0) {
                fixed (float* data = readings) {
                    ((delegate* unmanaged[Cdecl]<float*, int, DataType, void>)dataReceived)(data, readings.Length, band);
                }
            }
            lock (device) {
                device.Sweeping = false;
                Monitor.PulseAll(device);
            }
        }

        // One reading per MHz of the band; dual band is the 2.4 GHz readings followed by the 5 GHz ones.
        private static int Readings(DataType band) {
            return band switch {
                DataType.Band2_4GHz => 2500 - 2400 + 1,
                DataType.Band5GHz => 5895 - 5150 + 1,
                DataType.Band6GHz => 7125 - 5925 + 1,
                _ => Readings(DataType.Band2_4GHz) + Readings(DataType.Band5GHz),
            };
        }
    }
}
