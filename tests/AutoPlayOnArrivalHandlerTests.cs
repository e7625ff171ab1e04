using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using ValviDex.PicShrinkAutoPlayExt;
using ValviDex.PicShrinkAutoPlayExt.Example;
using Xunit;

namespace ValviDex.Tests
{
    public class AutoPlayOnArrivalHandlerTests
    {
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);

        static AutoPlayOnArrivalHandlerTests()
        {
            // Mono keeps HKLM and HKCR under MONO_REGISTRY_PATH: a store of the tests' own
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        [Fact]
        public void RegisterWritesTheKeysAndUnregisterRemovesThem()
        {
            Program.InvokeMarked(typeof(ComRegisterFunctionAttribute));

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Software\Classes\CLSID\{88EDF076-AE3B-4249-9315-31EE418AE00D}"))
            {
                Assert.Equal("ValviDex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler", key.GetValue(""));
                Assert.Equal("com.valvidex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler", key.OpenSubKey("ProgID").GetValue(""));
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Directory\Background\shell\PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler"))
            {
                Assert.Equal(@"Software\Classes\CLSID\{88EDF076-AE3B-4249-9315-31EE418AE00D}", key.OpenSubKey("Handler").GetValue(""));
                Assert.Equal("com.valvidex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler", key.OpenSubKey("ProgID").GetValue(""));
            }
            Assert.Equal("", Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\AppID").GetValue("AppId"));
            Assert.Equal("Shrink Pictures in this folder",
                Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\Software\Classes\AutoPlayOnArrivalHandler\AppId").GetValue("Title"));

            Program.InvokeMarked(typeof(ComUnregisterFunctionAttribute));

            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"Software\Classes\CLSID\{88EDF076-AE3B-4249-9315-31EE418AE00D}"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"Directory\Background\shell\PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\AppID").GetValue("AppId"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\Software\Classes\AutoPlayOnArrivalHandler\AppId"));
        }

        [Fact]
        public void DragFeedbackOffersCopy()
        {
            ShellNative.IDropTarget target = new AutoPlayOnArrivalHandler();
            ShellNative.DropPoint point = new ShellNative.DropPoint(0, 0);
            UInt32 effect = 0;
            Assert.Equal(0, target.DragEnter(IntPtr.Zero, 0, point, ref effect));
            Assert.Equal(1U, effect);
            effect = 0;
            Assert.Equal(0, target.DragOver(0, point, ref effect));
            Assert.Equal(1U, effect);
            Assert.Equal(0, target.DragLeave());

            // Explorer calls through the vtable, the POINTL as one 64-bit value and a 32-bit effect; DragOver follows
            // IUnknown's three and DragEnter
            IntPtr unknown = Marshal.GetComInterfaceForObject(target, typeof(ShellNative.IDropTarget));
            DragOverCall dragOver = (DragOverCall)Marshal.GetDelegateForFunctionPointer(
                Marshal.ReadIntPtr(Marshal.ReadIntPtr(unknown), 4 * IntPtr.Size), typeof(DragOverCall));
            IntPtr cell = Marshal.AllocHGlobal(8);
            Marshal.WriteInt64(cell, -1);
            Assert.Equal(0, dragOver(unknown, 0, 0, cell));
            Assert.Equal(new[] { 1, -1 }, new[] { Marshal.ReadInt32(cell), Marshal.ReadInt32(cell, 4) });
            Marshal.FreeHGlobal(cell);
            Marshal.Release(unknown);
        }

        private delegate int DragOverCall(IntPtr self, UInt32 keyState, Int64 point, IntPtr effect);

        [Fact]
        public void DropStartsTheRunnerWithContextScriptAndTheFiles()
        {
            string home = NewFolder();
            string runner = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/PicShrinkPortable");
            string[] files = { Path.Combine(home, "my photo.jpg"), Path.Combine(home, "say \"hi\"\\there.jpg") };
            RunExample(home, "autorun", runner);

            string[] lines = RunExample(home, new[] { "drop" }.Concat(files).ToArray());

            int script = Array.FindIndex(lines, line => line.EndsWith("context_user.py"));
            Assert.True(script >= 0, string.Join("\n", lines));
            Assert.Equal(files, lines.Skip(script + 1).Take(2));
            Assert.Contains("drop: 0x00000000", lines);
        }

        [Fact]
        public void DropWithoutCommandProcessorKeyStartsNothing()
        {
            string[] lines = RunExample(NewFolder(), "drop", "a.jpg");

            Assert.Equal(new[] { "effect: 1", "drop: 0x00000000" }, lines);
        }

        [Fact]
        public void DropWithoutHDropReturnsQueryGetDataCode()
        {
            ShellNative.IDropTarget target = new AutoPlayOnArrivalHandler();
            NoHDropDataObject data = new NoHDropDataObject();
            IntPtr unknown = Marshal.GetIUnknownForObject(data);
            UInt32 effect = 0;

            int result = target.Drop(unknown, 0, new ShellNative.DropPoint(0, 0), ref effect);

            Marshal.Release(unknown);
            Assert.Equal(DV_E_FORMATETC, result);
            Assert.False(data.GetDataCalled);
        }

        /// <summary>
        /// Runs the example with HOME, and so HKCU, in the given folder; returns what it and the runner print.
        /// </summary>
        private static string[] RunExample(string home, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono");
            psi.Arguments = "PicShrinkAutoPlayExt.Example.exe " + string.Join(" ", args.Select(arg => "'" + arg.Replace("'", "'\\''") + "'"));
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.EnvironmentVariables["HOME"] = home;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        private sealed class NoHDropDataObject : IDataObject
        {
            public bool GetDataCalled;

            public int QueryGetData(ref FORMATETC format) => DV_E_FORMATETC;

            public void GetData(ref FORMATETC format, out STGMEDIUM medium)
            {
                GetDataCalled = true;
                throw new COMException(null, DV_E_FORMATETC);
            }

            public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium) => throw new NotImplementedException();

            public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut) => throw new NotImplementedException();

            public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release) => throw new NotImplementedException();

            public IEnumFORMATETC EnumFormatEtc(DATADIR direction) => throw new NotImplementedException();

            public int DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection) => throw new NotImplementedException();

            public void DUnadvise(int connection) => throw new NotImplementedException();

            public int EnumDAdvise(out IEnumSTATDATA enumAdvise) => throw new NotImplementedException();
        }
    }
}
