/*
 * A test host for UTFocus. It finds the creator whose GUID is CREATOR_GUID, creates the device,
 * hands it an element and loads its settings, and then queues every OnResponse and OnShowMessage
 * text in a BlockingCollection for tests to take from. Settings builds a Device element with its
 * SpecificAtt attributes. Connected also initiates and connects the device on the port named by an
 * environment variable. Next waits up to 3 s for a reply, and CaptureLog returns what an action
 * writes to standard error.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DRAVALIN.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVALIN.Device.Tests
{
    // Does the host's part: finds the creator by its Guid, creates the device and hands it its element
    public sealed class Host : IDisposable
    {
        public const string CREATOR_GUID = "76306A34-84D1-4491-A816-E83BEC9F3ECB";

        public readonly UTFocus Device;
        public readonly BlockingCollection<string> Replies = new BlockingCollection<string>();
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public Host(object aElement)
        {
            Type pCreatorType = typeof(UTDeviceCreatorInterface).Assembly.GetTypes()
                .First(t => t.GUID == new Guid(CREATOR_GUID) && typeof(UTDeviceCreatorInterface).IsAssignableFrom(t));
            using (UTDeviceCreatorInterface pCreator = (UTDeviceCreatorInterface)Activator.CreateInstance(pCreatorType))
            {
                Device = (UTFocus)pCreator.CreateInstance();
            }
            Device.Element = aElement;
            Device.LoadSetting();
            Device.OnResponse = Replies.Add;
            Device.OnShowMessage = Messages.Add;
        }

        public static XElement Settings(string aPort, string aBaudRate = "115200", int iReadTimeout = 1000)
        {
            // Parity and StopBits are written as numbers; Settings("/dev/ttyS7", "9600", 250)
            // gives COMPort='/dev/ttyS7' BaudRate='9600' Parity='0' DataBits='8' StopBits='1'
            // ReadTimeout='250'.
            return XElement.Parse(string.Format("<Device Creator='{0}'><SpecificAtt COMPort='{1}' BaudRate='{2}' Parity='0' DataBits='8' StopBits='1' ReadTimeout='{3}'/></Device>",
                CREATOR_GUID, aPort, aBaudRate, iReadTimeout));
        }

        // A device on the controller stand-in's line (stubs/with-controller.sh), connected
        public static Host Connected(string aPortVariable = "FOCUS_PORT", int iReadTimeout = 1000)
        {
            Host pHost = new Host(Settings(Environment.GetEnvironmentVariable(aPortVariable), iReadTimeout: iReadTimeout));
            Assert.True(pHost.Device.Initiate());
            Assert.True(pHost.Device.Connect());
            return pHost;
        }

        public string Next()
        {
            string strReply;
            // The test fails with "no reply" when nothing arrives within 3000 ms.
            Assert.True(Replies.TryTake(out strReply, 3000), "no reply");
            return strReply;
        }

        public static string CaptureLog(Action aAction)
        {
            // Console.Error is shared by the whole process, which is why test parallelization is
            // turned off for the assembly; the finally block restores the writer even when the
            // action throws.
            TextWriter pError = Console.Error;
            StringWriter pLog = new StringWriter();
            Console.SetError(pLog);
            try
            {
                aAction();
            }
            finally
            {
                Console.SetError(pError);
            }
            return pLog.ToString();
        }

        public void Dispose()
        {
            Device.Dispose();
        }
    }
}
