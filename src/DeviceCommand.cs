/*
 * Holds one command, with its caller, destination, command text and ttl count, as public fields.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using Newtonsoft.Json;
using GalnoTor;

namespace GarroTro
{
	public class DeviceCommand
	{
		public string caller;
		public string dest;
		public string command;
		public int ttl;
		public DeviceCommand()
		{

		}
	}
}
