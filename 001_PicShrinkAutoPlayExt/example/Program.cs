/*
 * Plays the hosts of the AutoPlay handler, which this machine lacks: regasm (register, unregister),
 * PicShrinkPortable's setup (autorun) and Explorer's drag and drop (drop).
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Microsoft.Win32;

namespace ValviDex.PicShrinkAutoPlayExt.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : null)
            {
                case "register":
                    InvokeMarked(typeof(ComRegisterFunctionAttribute));
                    return 0;
                case "unregister":
                    InvokeMarked(typeof(ComUnregisterFunctionAttribute));
                    return 0;
                case "autorun":
                    if (args.Length != 2)
                    {
                        break;
                    }
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Command Processor"))
                    {
                        key.SetValue("AutoRun", args[1]);
                    }
                    return 0;
                case "drop":
                    return Drop(args.Skip(1).ToArray());
            }
            Console.Error.WriteLine("usage: register | unregister | autorun PATH | drop FILE...");
            return 2;
        }

        /// <summary>
        /// Calls the static methods marked with the attribute, as regasm does, with the class's CLSID key.
        /// </summary>
        internal static void InvokeMarked(Type attribute)
        {
            foreach (Type type in typeof(AutoPlayOnArrivalHandler).Assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.IsDefined(attribute, false))
                    {
                        string key = @"HKEY_CLASSES_ROOT\CLSID\{" + type.GUID.ToString().ToUpperInvariant() + "}";
                        method.Invoke(null, new object[] { key });
                    }
                }
            }
        }

        private static int Drop(string[] files)
        {
            ShellNative.IDropTarget target = new AutoPlayOnArrivalHandler();
            ShellNative.DropPoint point = new ShellNative.DropPoint(0, 0);
            UInt32 effect = 0;
            IntPtr dataObject = Marshal.GetIUnknownForObject(new HDropDataObject(files));
            try
            {
                target.DragEnter(dataObject, 0, point, ref effect);
                Console.WriteLine("effect: {0}", effect);
                int result = target.Drop(dataObject, 0, point, ref effect);
                Console.WriteLine("drop: 0x{0:X8}", result);
                return result == 0 ? 0 : 1;
            }
            finally
            {
                Marshal.Release(dataObject);
            }
        }
    }

    /// <summary>
    /// Offers the files as CF_HDROP: a DROPFILES block with wide names in an HGLOBAL.
    /// </summary>
    internal sealed class HDropDataObject : IDataObject
    {
        private const short CF_HDROP = 15;
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);

        private readonly string[] m_Files;

        public HDropDataObject(string[] files)
        {
            m_Files = files;
        }

        public int QueryGetData(ref FORMATETC format)
        {
            return format.cfFormat == CF_HDROP && (format.tymed & TYMED.TYMED_HGLOBAL) != 0 ? 0 : DV_E_FORMATETC;
        }

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            Marshal.ThrowExceptionForHR(QueryGetData(ref format));
            // DROPFILES: pFiles, pt.x, pt.y, fNC, fWide; then the names, each ended by a null, and one more null
            byte[] names = Encoding.Unicode.GetBytes(string.Join("\0", m_Files) + "\0\0");
            byte[] block = new byte[20 + names.Length];
            BitConverter.GetBytes(20).CopyTo(block, 0);
            BitConverter.GetBytes(1).CopyTo(block, 16);
            names.CopyTo(block, 20);
            medium.tymed = TYMED.TYMED_HGLOBAL;
            medium.unionmember = Marshal.AllocHGlobal(block.Length);
            medium.pUnkForRelease = null;
            Marshal.Copy(block, 0, medium.unionmember, block.Length);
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
