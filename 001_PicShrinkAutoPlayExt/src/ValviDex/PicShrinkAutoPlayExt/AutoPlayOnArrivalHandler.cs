using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using System.Diagnostics;

namespace ValviDex.PicShrinkAutoPlayExt
{
    [Guid("88EDF076-AE3B-4249-9315-31EE418AE00D"), ComVisible(true)]
    public class AutoPlayOnArrivalHandler : ShellNative.IDropTarget
    {
        static uint _ClipboardFormat = ShellNative.RegisterClipboardFormatW("Shell IDList Array");

        #region IDropTarget Members

        int ShellNative.IDropTarget.DragEnter(IntPtr pDataObject, UInt32 grfKeyState, ShellNative.DropPoint pt, ref UInt32 pdwEffect)
        {
            // Tell the OLE drag and drop manager that we are interested in performing the drop operation.
            pdwEffect = 1; // DROPEFFECT_COPY
            return 0;
        }

        int ShellNative.IDropTarget.DragOver(UInt32 grfKeyState, ShellNative.DropPoint pt, ref UInt32 pdwEffect)
        {
            // Tell the OLE drag and drop manager that we are interested in performing the drop operation.
            pdwEffect = 1; // DROPEFFECT_COPY
            return 0;
        }

        int ShellNative.IDropTarget.DragLeave()
        {
            return 0;
        }

        int ShellNative.IDropTarget.Drop(IntPtr pDataObject, UInt32 grfKeyState, ShellNative.DropPoint pt, ref UInt32 pdwEffect)
        {
            Int32 hResult = 0;

            try
            {
                IDataObject pDataObj;
                pDataObj = (System.Runtime.InteropServices.ComTypes.IDataObject)Marshal.GetObjectForIUnknown(pDataObject);

                FORMATETC fmtetc = new FORMATETC();
                fmtetc.cfFormat = 15; // CF_HDROP
                fmtetc.ptd = IntPtr.Zero;
                fmtetc.dwAspect = DVASPECT.DVASPECT_CONTENT;
                fmtetc.lindex = -1;
                fmtetc.tymed = TYMED.TYMED_HGLOBAL;
                STGMEDIUM medium = new STGMEDIUM();
                hResult = pDataObj.QueryGetData(ref fmtetc);
                if (hResult == 0)
                {
                    pDataObj.GetData(ref fmtetc, out medium);

                    IntPtr drop_list = medium.unionmember;

                    uint fileCount = ShellNative.DragQueryFile(drop_list, uint.MaxValue, null, 0);
                    String[] files = new String[fileCount];
                    for (uint c = 0; c < fileCount; c++)
                    {
                        StringBuilder buffer = new StringBuilder(1024);
                        ShellNative.DragQueryFile(drop_list, c, buffer, (uint)buffer.Capacity + 1);
                        files[c] = buffer.ToString();
                    }
                    ShellNative.ReleaseStgMedium(ref medium);
                    OnArrival(files);
                }
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(pDataObj);
            }
            catch (Exception)
            {
            }
            return hResult;
        }

        int GetDropData(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj)
        {
            Int32 hResult = 0;
            try
            {
                FORMATETC fmtetc = new FORMATETC();
                fmtetc.cfFormat = (short)_ClipboardFormat;
                fmtetc.ptd = IntPtr.Zero;
                fmtetc.dwAspect = DVASPECT.DVASPECT_CONTENT;
                fmtetc.lindex = -1;
                fmtetc.tymed = TYMED.TYMED_HGLOBAL;
                hResult = pDataObj.QueryGetData(ref fmtetc);

                if (hResult == 0)
                {
                    STGMEDIUM medium = new STGMEDIUM();
                    pDataObj.GetData(ref fmtetc, out medium);

                    // dereference the pidlList (from Explorer UI)
                    ItemIdList pidlList = (ItemIdList)ShellNative.GlobalLock(medium.unionmember);

                    IntPtr pidlNull = IntPtr.Zero;

                    if (!pidlNull.Equals(pidlList))
                    {
                        hResult = GetPidlFromCidl(pidlList);

                        // clean up
                        ShellNative.GlobalUnlock(pidlList.GetHandle());
                    }
                    ShellNative.ReleaseStgMedium(ref medium);
                }
            }
            catch (Exception)
            {
            }

            return hResult;
        }

        private int GetPidlFromCidl(ItemIdList pidlList)
        {
            int hResult = 0;

            int cidlist = pidlList.GetCount();


            // Iterate through all the pidls in the PIDLLIST
            for (int i = 1; i <= cidlist; i++)
            {
                IntPtr pidlFolder = pidlList.GetParentFolder();
                IntPtr pidl = pidlList.GetItem(i);

                PidlHandle pidlItem = (PidlHandle)ShellNative.ILCombine(pidlFolder, pidl);
                if (!pidlItem.IsNull())
                {

                    // After all's said and done, we can finally get our names
                    IntPtr shellfolder;
                    IntPtr childpidl;
                    hResult = ShellNative.SHBindToParent(
                        (IntPtr)pidlItem,
                        ShellNative.GetShellFolderIid(), out shellfolder, out childpidl);
                    if (0 == hResult)
                    {
                        ShellNative.IShellFolder shell = (ShellNative.IShellFolder)Marshal.GetObjectForIUnknown(shellfolder);

                        ShellNative.StrRet nameRet;
                        hResult = (int)shell.GetDisplayNameOf(childpidl, ShellNative.SHGDN.SHGDN_FORPARSING, out nameRet);
                        if (0 == hResult)
                        {
                            string sFilePath;
                            hResult = ShellNative.StrRetToBSTR(ref nameRet, childpidl, out sFilePath);
                        }
                        Marshal.FinalReleaseComObject(shell);
                        Marshal.Release(shellfolder);
                    }
                    ShellNative.ILFree(pidlItem.GetPidl());
                }
            }
            return hResult;
        }

        [ComRegisterFunction()]
        static void Register(string t)
        {

            RegistryKey root = Registry.ClassesRoot;
            RegistryKey classKey = root.CreateSubKey(Constants.ClassIdKey);
            classKey.SetValue(string.Empty, Constants.ClassName);

            RegistryKey progidKey = classKey.CreateSubKey("ProgID");
            progidKey.SetValue(string.Empty, Constants.ProgId);
            progidKey.Close();

            classKey.Close();

            classKey = root.CreateSubKey(Constants.BackgroundShellKey);
            classKey.SetValue(string.Empty, Constants.ClassName);

            progidKey = classKey.CreateSubKey("ProgID");
            progidKey.SetValue(string.Empty, Constants.ProgId);
            progidKey.Close();

            progidKey = classKey.CreateSubKey(Constants.HandlerSubKey);
            progidKey.SetValue(string.Empty, Constants.ClassIdKey);
            progidKey.Close();

            progidKey = classKey.CreateSubKey(Constants.ProgIdClassIdKey);
            progidKey.SetValue("ProgID", Constants.ProgId);
            progidKey.Close();

            classKey.Close();
            root.Close();


            RegistryKey HKLM = Registry.LocalMachine;


            //create appid key
            classKey = HKLM.CreateSubKey(Constants.ClassesClsidKey);
            RegistryKey appidKey = classKey.CreateSubKey(Constants.AppIdKey);
            appidKey.SetValue("AppId", string.Empty);
            appidKey.Close();

            RegistryKey shellExt =
                classKey.CreateSubKey(Constants.HandlerClassesKey);
            RegistryKey handlerAppidKey = shellExt.CreateSubKey("AppId");


            string location = typeof(AutoPlayOnArrivalHandler).Assembly.Location;

            StringBuilder sb = new StringBuilder(location).Append("\\handler.html");

            handlerAppidKey.SetValue("Application", "http://picshrink.example/");
            handlerAppidKey.SetValue("DefaultIcon", sb.ToString());
            handlerAppidKey.SetValue("InvokeVerb", Constants.BackgroundShellKey);
            handlerAppidKey.SetValue("Title", "Shrink Pictures in this folder");
            handlerAppidKey.SetValue("Verb", "Shrink up to 40% faster in this folder than Windows Explorer select");

            handlerAppidKey.Close();
            shellExt.Close();
            classKey.Close();
            HKLM.Close();
        }

        #endregion

        [ComUnregisterFunction()]
        static void Unregister(string location)
        {
            // Delete the key instead of trying to change it

            RegistryKey root = Registry.ClassesRoot;

            root.DeleteSubKey(Constants.JpgClassesKey, false);

            root.DeleteSubKeyTree(Constants.ClassIdKey, false);

            root.DeleteSubKey(Constants.Quote, false);

            root.DeleteSubKey(Constants.BackgroundShellProgIdKey, false);

            root.DeleteSubKey(Constants.HandlerClassesKey, false);

            root.DeleteSubKey(Constants.ClassesAppIdKey, false);

            root.DeleteSubKey(Constants.AllFilesShellKey, false);

            root.DeleteSubKeyTree(Constants.BackgroundShellKey, false);

            root.Close();

            RegistryKey HKLM = Registry.LocalMachine;
            RegistryKey SOFTWARE = HKLM.OpenSubKey(Constants.ClassesClsidKey);
            RegistryKey classKey = SOFTWARE.OpenSubKey(Constants.AppIdKey, true);

            classKey.DeleteValue("AppId", false);

            classKey.Close();

            classKey = SOFTWARE.OpenSubKey(Constants.HandlerClassesKey, true);

            classKey.DeleteSubKey("AppId", false);

            classKey.Close();

            SOFTWARE.Close();
            HKLM.Close();
        }



        private static void OnArrival(string[] args)
        {

            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey
                 (@"Software\Microsoft\Command Processor",
                 RegistryKeyPermissionCheck.Default);
            if (registryKey == null)
            {
                return;
            }
            string runner = (string)registryKey
                 .GetValue("AutoRun", null);
            registryKey.Close();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = runner;
            psi.Arguments = @"C:\ProgramData\ValviDex\PicShrinkPortable\DATA\repos\PicShrink\src\context_user.py";
            for (int i = 0; i < args.Length; i++)
            {
                psi.Arguments += " ";
                psi.Arguments += QuoteArgument(args[i]);
            }
            System.Diagnostics.Process.Start(psi);

        }

        private static string QuoteArgument(string arg)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in arg)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(ch);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
