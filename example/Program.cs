/*
 * Reads a device configuration file (the first argument, else example/focus.xml) and finds the
 * creator type in the device assembly whose GUID equals the Device element's Creator attribute.
 * That creator makes the UTFocus, which gets callbacks, its element and its settings, and is then
 * initiated and connected. After that, each console line names a public property to print, a
 * public method to call with the line's other words as arguments, or Setup to show the setup form
 * and save the file. A method call blocks the loop until a reply callback fires or ReadTimeOut
 * plus 100 ms pass.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using DRAVALIN.Device;

namespace DRAVALIN.Example
{
    // The host's part: creates the device of a configuration file through its creator, then calls
    // one public member of the device a line ("ZMove 100 True True", "GetZPosition", "Version", "Setup")
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            string strPath = aArgs.Length > 0 ? aArgs[0] : "example/focus.xml";
            XmlDocument pDocument = new XmlDocument();
            pDocument.Load(strPath);
            // "//Device" takes the first Device element anywhere in the file; a file without one
            // leaves pElement null, and GetAttribute below then throws.
            XmlElement pElement = (XmlElement)pDocument.SelectSingleNode("//Device");

            Guid pCreatorGuid = new Guid(pElement.GetAttribute("Creator"));
            // Type.GUID of a class with a GuidAttribute is that attribute's value, so the creator
            // class must carry the same Guid; First throws InvalidOperationException when no type
            // matches.
            Type pCreatorType = typeof(UTDeviceCreatorInterface).Assembly.GetTypes()
                .First(t => t.GUID == pCreatorGuid && typeof(UTDeviceCreatorInterface).IsAssignableFrom(t));
            UTFocus pDevice;
            // The creator is disposed as soon as it has made the device; the device itself lives
            // until the end of Main.
            using (UTDeviceCreatorInterface pCreator = (UTDeviceCreatorInterface)Activator.CreateInstance(pCreatorType))
            {
                pDevice = (UTFocus)pCreator.CreateInstance();
            }

            AutoResetEvent pReplied = new AutoResetEvent(false);
            // Setting pReplied lets the wait after a method call end as soon as the reply arrives.
            pDevice.OnResponse = aMessage => { Console.WriteLine("reply: " + aMessage); pReplied.Set(); };
            pDevice.OnShowMessage = aMessage => Console.WriteLine("message: " + aMessage);
            // The settings that LoadSetting reads come from this element, as SettingsTests checks.
            pDevice.Element = pElement;
            pDevice.LoadSetting();
            pDevice.Initiate();
            Console.WriteLine(pDevice.Connect() ? "connected to " + pDevice.PortName : "not connected");

            string strLine;
            while (null != (strLine = Console.ReadLine()))
            {
                string[] strWords = strLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (strWords.Length == 0)
                    continue;

                // Properties are found by exact, case-sensitive name, so "Version" works and
                // "version" does not.
                PropertyInfo pProperty = typeof(UTFocus).GetProperty(strWords[0]);
                // Methods match on name and on the number of words after it, so "ZMove 100 True
                // True" picks a three-parameter ZMove; among overloads with the same count the
                // first one listed wins.
                MethodInfo pMethod = typeof(UTFocus).GetMethods()
                    .FirstOrDefault(m => m.Name == strWords[0] && m.GetParameters().Length == strWords.Length - 1);
                try
                {
                    // Setup is tested first, so it is never looked up as a property or method.
                    if (strWords[0] == "Setup")
                    {
                        pDevice.GetSetupForm().ShowDialog();
                        // Saving writes the whole document back to the file it came from,
                        // including any changes that Apply in the form made to the element.
                        pDocument.Save(strPath);
                    }
                    else if (null != pProperty && pProperty.CanRead)
                        Console.WriteLine("{0}: {1}", pProperty.Name, pProperty.GetValue(pDevice));
                    else if (null != pMethod)
                    {
                        // Resetting before the call stops a late reply to an earlier command from
                        // ending this wait.
                        pReplied.Reset();
                        // Convert.ChangeType parses each word into its parameter's type, so "100"
                        // becomes an int and "True" a bool; a word that doesn't parse throws
                        // FormatException, which the catch below reports.
                        pMethod.Invoke(pDevice, pMethod.GetParameters().Select((p, i) => Convert.ChangeType(strWords[i + 1], p.ParameterType)).ToArray());
                        // The wait ends after ReadTimeOut + 100 ms even without a reply, e.g. 1100
                        // ms for a ReadTimeOut of 1000.
                        pReplied.WaitOne(pDevice.ReadTimeOut + 100);
                    }
                    else
                        Console.WriteLine("unknown: " + strLine);
                }
                catch (Exception ex)
                {
                    // Invoke wraps the called method's exception in a TargetInvocationException;
                    // GetBaseException unwraps it to the inner cause.
                    Console.WriteLine("error: " + ex.GetBaseException().Message);
                }
            }

            // The device is disposed only once standard input ends.
            pDevice.Dispose();
        }
    }
}
