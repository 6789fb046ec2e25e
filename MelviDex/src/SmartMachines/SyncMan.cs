using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using MelviDex;

namespace Fenleza.SmartMachines
{
	/// <summary>
	/// Links source files (streams) to the logs they feed.
	/// </summary>
	public class SyncMan
	{
		private Dictionary<string, SMLog> LogOfStream = new Dictionary<string, SMLog>();
		private Dictionary<string, List<string>> StreamsOfLog = new Dictionary<string, List<string>>();

		/// <summary>
		/// A new log of the named paddock, season and operation, named after the stream's file;
		/// client, farm and paddock are found in gd by name or created there.
		/// </summary>
		public SMLog CreateLog(GenericData gd, string AStream, string AClient, string AFarm, string APaddock, int ASeason, string AnOperation)
		{
			SMClient client = Find(gd, "Client", AClient, Guid.Empty) as SMClient;
			if (client == null)
			{
				client = new SMClient(gd);
				client.Name = AClient;
				client.Save();
			}
			SMFarm farm = Find(gd, "Farm", AFarm, client.UID) as SMFarm;
			if (farm == null)
			{
				farm = new SMFarm(gd, client.UID);
				farm.Name = AFarm;
				farm.Save();
			}
			SMPaddock paddock = Find(gd, "Paddock", APaddock, farm.UID) as SMPaddock;
			if (paddock == null)
			{
				paddock = new SMPaddock(farm);
				paddock.Name = APaddock;
				paddock.Save();
			}
			SMLog log = new SMLog(gd, paddock.UID, ASeason, AnOperation);
			log.Name = Path.GetFileName(AStream);
			return log;
		}

		private static ISetupObject Find(GenericData gd, string AType, string AName, Guid AParent)
		{
			foreach (ISetupObject so in gd[AType])
			{
				Guid parent = Guid.Empty;
				if (so is SMFarm) parent = ((SMFarm)so).ClientRef;
				if (so is SMPaddock) parent = ((SMPaddock)so).FarmRef;
				if (so.Name == AName && parent == AParent)
					return so;
			}
			return null;
		}

		/// <summary>
		/// Stores the log in its GenericData and records the stream as its source.
		/// </summary>
		public void SaveLog(SMLog ALog, string AStream)
		{
			ALog.Save();
			LogOfStream[AStream] = ALog;
			if (!StreamsOfLog.ContainsKey(ALog.Name))
				StreamsOfLog.Add(ALog.Name, new List<string>());
			StreamsOfLog[ALog.Name].Add(AStream);
		}

		public SMLog GetLog(string AStream)
		{
			return LogOfStream[AStream];
		}

		/// <summary>
		/// The paths of the streams of that log, in the order they were recorded.
		/// </summary>
		public object[] SourceOf(string ALogName)
		{
			return StreamsOfLog[ALogName].ToArray();
		}

		/// <summary>
		/// Logs of the same signature become the first of them: it takes the others' sources after
		/// its own, and the others leave gd.
		/// </summary>
		public void Merge(GenericData gd)
		{
			Dictionary<string, SMLog> kept = new Dictionary<string, SMLog>();
			foreach (ISetupObject so in gd["Processing Log"])
			{
				SMLog log = so as SMLog;
				SMLog first;
				if (!kept.TryGetValue(log.Signature, out first))
				{
					kept.Add(log.Signature, log);
					continue;
				}
				foreach (string stream in StreamsOfLog[log.Name])
				{
					StreamsOfLog[first.Name].Add(stream);
					LogOfStream[stream] = first;
				}
				StreamsOfLog.Remove(log.Name);
				gd.Remove(log.UID);
			}
		}

		/// <summary>
		/// Fills Distance (metres from the previous row of the same source) and Heading (degrees
		/// clockwise from north, from that row towards this one); the first row of a source gets 0.
		/// </summary>
		public void PostProcessLog(SMLog ALog)
		{
			DataRow prev = null;
			foreach (DataRow row in ALog.Records.Rows)
			{
				double dist = 0, heading = 0;
				if (prev != null && (int)prev["Source"] == (int)row["Source"])
				{
					double lat1 = ToRad((double)prev["Latitude"]), lat2 = ToRad((double)row["Latitude"]);
					double dlat = lat2 - lat1;
					double dlon = ToRad((double)row["Longitude"] - (double)prev["Longitude"]);
					double a = Math.Pow(Math.Sin(dlat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dlon / 2), 2);
					dist = 2 * EarthRadius * Math.Asin(Math.Sqrt(a));
					double y = Math.Sin(dlon) * Math.Cos(lat2);
					double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dlon);
					heading = (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
				}
				row["Distance"] = dist;
				row["Heading"] = heading;
				prev = row;
			}
		}

		private const double EarthRadius = 6371000;

		private static double ToRad(double ADegrees)
		{
			return ADegrees * Math.PI / 180;
		}
	}
}
