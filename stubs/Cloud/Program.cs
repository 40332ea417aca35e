// Stand-in for the cloud services: reads the locations, devices and release from the command
// line, serves them on 127.0.0.1 and takes commands on stdin.
using System;
using System.Collections.Generic;

namespace Cloud
{
    public static class Program
    {
        /// <summary>
        /// Cloud.exe [--port N] [--version V] ITEM...
        /// ITEM: location:ID:NAME[:locator=INT][:pin=PIN][:master=DEVICEID] or device:ID:IPV4.
        /// stdin: "end LOCATIONID" ends that location's sessions, "quit" stops.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 18080;
            string version = null;
            List<CloudLocation> locations = new List<CloudLocation>();
            Dictionary<string, string> devices = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                string[] parts = args[i].Split(':');
                if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--version")
                {
                    version = args[++i];
                }
                else if (parts[0] == "device" && parts.Length == 3)
                {
                    devices[parts[1]] = parts[2];
                }
                else if (parts[0] == "location" && parts.Length >= 3)
                {
                    CloudLocation location = new CloudLocation { Id = parts[1], Name = parts[2] };
                    for (int k = 3; k < parts.Length; k++)
                    {
                        string[] pair = parts[k].Split(new[] { '=' }, 2);
                        if (pair[0] == "locator") location.LocatorId = int.Parse(pair[1]);
                        else if (pair[0] == "pin") location.Pin = pair[1];
                        else if (pair[0] == "master") location.MasterDeviceId = pair[1];
                    }
                    locations.Add(location);
                }
                else
                {
                    Console.Error.WriteLine("unknown argument: " + args[i]);
                    return 2;
                }
            }

            CloudServer server = new CloudServer(port, version, locations, devices);
            server.Start();
            Console.WriteLine("READY");

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                if (line.StartsWith("end "))
                {
                    server.EndSessions(line.Substring(4).Trim());
                }
            }

            server.Stop();
            return 0;
        }
    }
}
