/*
 * Checks for one folder argument, writes the Product and AppFolder registry values that RegMan
 * reads, then connects through DBMan. It builds a square polygon with a triangular hole, saves it,
 * reloads it by the newest LayerID, prints it and disconnects. The exit code is 2 for bad usage, 1
 * when the connection fails and 0 on success.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

using Fenleza.Common;
using Fenleza.Data;
using Fenleza.Map;

namespace FenlezaDataExample
{
    /// <summary>
    /// Does a host's part: registers a FarmStar Lite install in the folder given (which holds
    /// Mapping.MDB), connects, saves a polygon with one hole into a layer group, loads it back by
    /// its LayerID and prints it.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: FenlezaDataExample.exe <folder holding Mapping.MDB>");
                return 2;
            }
            Log.ErrMode = Log.Mode.Dump;
            // These values go into the HKEY_CURRENT_USER key that RegMan.Product and
            // RegMan.AppFolder read, before Connect runs; GetFullPath stores a relative argument
            // as an absolute path.
            Registry.SetValue("HKEY_CURRENT_USER\\" + RegMan.KeyPath, "Product", "FSL");
            Registry.SetValue("HKEY_CURRENT_USER\\" + RegMan.KeyPath, "AppFolder", System.IO.Path.GetFullPath(args[0]));
            if (DBMan.Connect(0) != 0)
            {
                Console.WriteLine("Connect failed: " + Log.LastError);
                return 1;
            }
            Console.WriteLine("Connected to " + DBMan.Client);

            // Points are longitude and latitude pairs. UpdateMBR is needed because a Ring's Mbr
            // starts empty (minimums above maximums), and both SpatialObject.Mbr and
            // PolygonLayer.MbrWGS take their extent from it.
            Ring outer = new Ring(new Pt[] { new Pt(150.0, -34.0), new Pt(150.1, -34.0), new Pt(150.1, -34.1), new Pt(150.0, -34.1) });
            outer.UpdateMBR();
            Ring hole = new Ring(new Pt[] { new Pt(150.04, -34.04), new Pt(150.06, -34.04), new Pt(150.06, -34.06) });
            hole.UpdateMBR();
            SpatialObject field = new SpatialObject(outer);
            field.AddHole(hole);
            field.Style.FillColor = Color.FromArgb(10, 200, 30);
            field.Style.BndColor = Color.FromArgb(200, 0, 0);
            PolygonLayer layer = new PolygonLayer();
            layer.Name = "Paddock boundaries";
            layer.Add(field);
            DBLayer.Save(layer, "Example group");

            // This depends on the Save just above having produced the newest LayerID.
            PolygonLayer back = DBLayer.Load(DBMan.GetLastID("LayerID"));
            Console.WriteLine("Layer " + back.Name + ": " + back.Count + " polygon(s)");
            foreach (SpatialObject p in back)
            {
                Console.WriteLine("Polygon, fill " + p.Style.FillColor + ", boundary " + p.Style.BndColor);
                Print("  boundary", p.Boundary);
                // Enumerating a SpatialObject yields only its holes, which is why the boundary is
                // printed separately above.
                foreach (Ring r in p)
                    Print("  hole", r);
            }
            DBMan.Disconnect();
            return 0;
        }

        static void Print(string AWhat, Ring ARing)
        {
            Console.Write(AWhat + ":");
            for (int i = 0; i < ARing.Count; i++)
                Console.Write(" (" + ARing[i].x + ", " + ARing[i].y + ")");
            Console.WriteLine();
        }
    }
}
