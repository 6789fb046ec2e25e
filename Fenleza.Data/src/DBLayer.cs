/*
 * Stores polygon layers in a relational map database and reads polygon, point, point-text and line
 * layers back from it. A save finds or creates a Layers row for the layer's group and name and
 * removes that layer's old Objects rows when the row already exists. It then writes one Objects
 * row per polygon and puts its vertices into Points3d, with a 999,999 row before each hole so that
 * Load can split the rings again. Row IDs come from the counters read by DBMan.GetLastID and are
 * written back with SetLastID after use. Both saves report through one shared progress object that
 * lets the user cancel, and each loader gives the layer a ServerGUID, writing a new one into the
 * Layers row when it is missing.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using Fenleza.Common;
using Fenleza.Map;

namespace Fenleza.Data
{
    /// <summary>
    /// All members are static, and the only state held in the class is the progress object, so
    /// layer and object numbering lives only in the database counters.
    /// </summary>
    public static class DBLayer
    {
        /// <summary>
        /// Shared by both Save overloads: each sets Description to the layer name and calls Update
        /// once per polygon, so a caller watching Progress sees the current layer and count.
        /// </summary>
        private static GeneralProcessor _Progress;
        public static GeneralProcessor Progress { get { return _Progress; } }
        static DBLayer()
        {
            // Created once in the static constructor, so the same instance and Title serve every
            // save for the life of the process.
            _Progress = new GeneralProcessor();
            _Progress.Title = "Saving Layer into Database";
        }
        public static int Save(PolygonLayer ALayer)
        {
            // Returns 1 without writing when the layer's map has no DBGroupTag to give the group
            // and map IDs, -1 when the save fails part way, and 0 on success.
            if (ALayer.Map==null || ! (ALayer.Map is FPMap) || ! ( ((FPMap)ALayer.Map).Tag is DBGroupTag ))
                return 1;
            // The guard above has already checked both types, so map and tag are non-null here.
            FPMap map = ALayer.Map as FPMap;
            DBGroupTag tag = map.Tag as DBGroupTag;
            // Everything from the layer lookup to the counter update sits in one try, so any
            // exception is logged and turns into -1 instead of reaching the caller.
            try
            {
                _Progress.Description="Polygon Layer "+ALayer.Name;
                // A layer is identified by its group ID together with its name (Description), so
                // saving a layer with the same name into the same group reuses that Layers row
                // rather than adding a second one.
                DataRow row=DBMan.SelectFirst("Layers", "WHERE LayerGroupID="+tag.LayerGroupID + " AND Description=" + DBMan.Quote(ALayer.Name));

                int layerid;
                if (row!=null)
                {
                    // The Layers row itself is kept as it is, including its old extent and
                    // LastEdit; only this layer's Objects rows are removed before the polygons are
                    // written again.
                    layerid=new DBInt(row["LayerID"]);
                    //Delete previous stuff for this layer (objects)
                    DBMan.Delete("Objects", "WHERE LayerID=" + layerid);
                }
                else
                {
                    // Write Layer member, and Objects and Points3d for each polygon
                    InsertQuery insLayers = new InsertQuery("Layers");
                    // The new ID is taken from the LayerID counter alone: with a counter of 40 the
                    // layer gets 41, which SetLastID below then stores as the counter.
                    layerid= DBMan.GetLastID("LayerID") + 1;
                    insLayers.Add("LayerID", layerid);
                    insLayers.Add("LayerGroupID", tag.LayerGroupID);
                    insLayers.Add("MapID", tag.MapID);
                    insLayers.Add("Description", ALayer.Name);
                    insLayers.Add("Visible", -1);
                    insLayers.Add("Editable",-1);
                    insLayers.Add("Fixed", 0);
                    insLayers.Add("HasData", 0);
                    insLayers.Add("TrackChanges", false);
                    insLayers.Add("Report", 0);
                    insLayers.Add("ManualLoading", 0);
                    insLayers.Add("DataEntry", false);
                    // The layer row's bounds come from the layer's WGS rectangle: North is its
                    // ymax, South ymin, West xmin and East xmax.
                    insLayers.Add("North", ALayer.MbrWGS.ymax);
                    insLayers.Add("West", ALayer.MbrWGS.xmin);
                    insLayers.Add("South", ALayer.MbrWGS.ymin);
                    insLayers.Add("East", ALayer.MbrWGS.xmax);
                    insLayers.Add("MinViewSize", 0);
                    insLayers.Add("MaxViewSize", 0);
                    insLayers.Add("RestrictedObjectType", 0);
                    insLayers.Add("Revision", 1);
                    insLayers.Add("LastEdit", DateTime.Now);
                    // ServerGUID holds the layer UID; the loaders read it back with new
                    // Guid(string), so the column has to return a GUID string.
                    insLayers.Add("ServerGUID", ALayer.UID);
                    insLayers.Add("ClientID", DBMan.ClientID);
                    DBMan.Exec(insLayers);
                    // The counter is advanced only after Exec has returned for the insert.
                    DBMan.SetLastID("LayerID", layerid);
                }

                // Object IDs run on from the ObjectID counter: with a counter of 100 the first
                // polygon gets 101, the next 102, and so on, one ID per polygon actually written.
                int objstart = DBMan.GetLastID("ObjectID") + 1;
                int cnt=1;
                // cnt counts polygons from 1 for the progress text and is advanced before the
                // cancel check, so a cancel on polygon 3 leaves polygons 1 and 2 written and
                // polygon 3 not.
                foreach (SpatialObject p in ALayer)
                {
                    UserAction action = _Progress.Update(cnt, ALayer.Count, "Polygon " + cnt + " of " + ALayer.Count);
                    cnt++;
                    // Cancelling only ends the loop: metadata and the ObjectID counter are still
                    // saved and the method still returns 0, so the layer keeps the polygons
                    // written so far.
                    if (action==UserAction.Canceled)
                        break;
                    InsertQuery insObjects=new InsertQuery("Objects");
                    insObjects.Add("ObjectID", objstart);
                    insObjects.Add("LayerID", layerid);
                    insObjects.Add("DataLinkID", 0);
                    insObjects.Add("PointTableID", 1);
                    insObjects.Add("ExtraID", 0);
                    // ObjectType 1 is the type Load selects, so the rows written here are the ones
                    // it reads back.
                    insObjects.Add("ObjectType", 1);
                    // Each object row stores its own rectangle from p.Mbr, while the layer row
                    // uses MbrWGS.
                    insObjects.Add("North", p.Mbr.ymax);
                    insObjects.Add("West", p.Mbr.xmin);
                    insObjects.Add("South", p.Mbr.ymin);
                    insObjects.Add("East", p.Mbr.xmax);
                    insObjects.Add("Tag", 0);
                    insObjects.Add("stLineStyle", 0);
                    insObjects.Add("stLineWidth", 1);
                    // Packs the colour as R + G*256 + B*65536, red in the low byte: R=255, G=128,
                    // B=0 gives 255 + 32768 + 0 = 33023. Load unpacks the same layout with masks,
                    // so the colour survives a round trip; alpha is not stored.
                    int fillcolor = p.Style.FillColor.B * 65536 + p.Style.FillColor.G * 256 + p.Style.FillColor.R;
                    int bndcolor = p.Style.BndColor.B * 65536 + p.Style.BndColor.G * 256 + p.Style.BndColor.R;
                    // The boundary colour is always written, so Load always turns ShowBnd on for
                    // polygons saved here.
                    insObjects.Add("stLineColor", bndcolor);
                    // Fill style 11 passes Load's test (greater than 0 and not 1), so a saved
                    // polygon loads back with UseFill on.
                    insObjects.Add("stFillStyle", 11);
                    insObjects.Add("stFillColor", fillcolor);
                    insObjects.Add("stFillChar", "!");
                    insObjects.Add("stFontID", 69);
                    insObjects.Add("stFontColor", 0);
                    insObjects.Add("stFontHeight", 35);
                    insObjects.Add("stFontUnits", 0);
                    insObjects.Add("stFontOrientation", 0);
                    insObjects.Add("stFontEscapement", 0);
                    insObjects.Add("stFontStyle", 0);
                    insObjects.Add("ClientID", DBMan.ClientID);
                    DBMan.Exec(insObjects);
                    // pidx is declared outside the for loop because it keeps counting into the
                    // hole rows, so the PointIDs of one object form one unbroken sequence from 0.
                    int pidx = 0;
                    for (; pidx < p.Boundary.Count; pidx++)
                    {
                        // Outer boundary vertices get PointIDs 0 to Boundary.Count-1; Load orders
                        // by PointID, so this numbering fixes the vertex order on reading.
                        Pt point = p.Boundary[pidx];
                        InsertQuery insPoints3d = new InsertQuery("Points3d");
                        insPoints3d.Add("PointID", pidx);
                        insPoints3d.Add("ObjectID", objstart);
                        insPoints3d.Add("X", point.x);
                        insPoints3d.Add("Y", point.y);
                        insPoints3d.Add("Z", 0);
                        insPoints3d.Add("ClientID", DBMan.ClientID);
                        DBMan.Exec(insPoints3d);
                    }
                    // Holes follow the outer ring in the same object, each introduced by a row at
                    // (999, 999). Example: a 4-point boundary and a 3-point hole give PointIDs 0-3
                    // for the boundary, 4 for the marker and 5-7 for the hole.
                    if (p.HaveHoles)
                    {
                        foreach (Ring hole in p)
                        {
                            InsertQuery insPoints3d = new InsertQuery("Points3d");
                            insPoints3d.Add("PointID", pidx++);
                            insPoints3d.Add("ObjectID", objstart);
                            // Load treats any point with X and Y both equal to 999 as the start of
                            // a hole, so this marker row is what separates the rings on reading.
                            insPoints3d.Add("X", 999);
                            insPoints3d.Add("Y", 999);
                            insPoints3d.Add("Z", 0);
                            insPoints3d.Add("ClientID", DBMan.ClientID);
                            DBMan.Exec(insPoints3d);
                            for (int k = 0; k < hole.Count; k++)
                            {
                                Pt point = hole[k];
                                insPoints3d = new InsertQuery("Points3d");
                                insPoints3d.Add("PointID", pidx++);
                                insPoints3d.Add("ObjectID", objstart);
                                insPoints3d.Add("X", point.x);
                                insPoints3d.Add("Y", point.y);
                                insPoints3d.Add("Z", 0);
                                insPoints3d.Add("ClientID", DBMan.ClientID);
                                DBMan.Exec(insPoints3d);
                            }
                        }
                    }
                    // The ID moves on only after a polygon and all its points are written, so a
                    // cancelled polygon uses no ID.
                    objstart++;
                }
                if (ALayer.MetaData != null)
                {
                    // Metadata is stored under the layer UID, the same key that Load passes to
                    // DBMetaData.Load.
                    DBMetaData.Save(ALayer.UID, ALayer.MetaData);
                }
                // After the loop objstart is one more than the last ObjectID written, or still the
                // counter plus one when no polygon was written, and that value is stored as the
                // new counter.
                DBMan.SetLastID("ObjectID", objstart);
            }
            catch(Exception e)
            {
                Log.Err("Failed to Save Layer Boundaries in DB.",e);
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Same layout as the tag-based Save, but the group and map IDs come from the caller.
        /// Points3d rows carry no ClientID here.
        /// </summary>
        private static int Save(int AMapID, int AGroupID, PolygonLayer ALayer)
        {
            // No map or tag check is made here; the group and map IDs are used exactly as given.
            try
            {
                _Progress.Description="Polygon Layer "+ALayer.Name;
                // Same lookup rule as the tag-based overload: an existing layer with this name in
                // AGroupID is reused, and its Objects rows are deleted first.
                DataRow row = DBMan.SelectFirst("Layers",
                    "WHERE LayerGroupID=" + AGroupID + " AND Description=" + DBMan.Quote(ALayer.Name));
                int layerid;
                if (row != null)
                {
                    layerid=new DBInt(row["LayerID"]);
                    //Delete previous stuff for this layer (objects)
                    DBMan.Delete("Objects", "WHERE LayerID=" + layerid);
                }
                else
                {
                    // Write Layer member, and Objects and Points3d for each polygon
                    InsertQuery insLayers = new InsertQuery("Layers");
                    layerid = DBMan.GetLastID("LayerID") + 1;
                    // The new ID is also pushed past the highest LayerID already in the table, so
                    // rows added without the counter cannot collide: a counter of 40 and a table
                    // maximum of 57 give 58, and 58 becomes the counter.
                    int maxid = DBMan.GetMaxInt("Layers", "LayerID");
                    if (maxid >= layerid)
                        layerid = maxid + 1;
                    insLayers.Add("LayerID", layerid);
                    insLayers.Add("LayerGroupID", AGroupID);
                    insLayers.Add("MapID", AMapID);
                    insLayers.Add("Description", ALayer.Name);
                    insLayers.Add("Visible", -1);
                    insLayers.Add("Editable", -1);
                    insLayers.Add("Fixed", 0);
                    insLayers.Add("HasData", 0);
                    insLayers.Add("TrackChanges", false);
                    insLayers.Add("Report", 0);
                    insLayers.Add("ManualLoading", 0);
                    insLayers.Add("DataEntry", false);
                    insLayers.Add("North", ALayer.MbrWGS.ymax);
                    insLayers.Add("West", ALayer.MbrWGS.xmin);
                    insLayers.Add("South", ALayer.MbrWGS.ymin);
                    insLayers.Add("East", ALayer.MbrWGS.xmax);
                    insLayers.Add("MinViewSize", 0);
                    insLayers.Add("MaxViewSize", 0);
                    insLayers.Add("RestrictedObjectType", 0);
                    insLayers.Add("Revision", 1);
                    insLayers.Add("LastEdit", DateTime.Now);
                    insLayers.Add("ServerGUID", ALayer.UID);
                    insLayers.Add("ClientID", DBMan.ClientID);
                    DBMan.Exec(insLayers);
                    DBMan.SetLastID("LayerID", layerid);
                }

                int objstart = DBMan.GetLastID("ObjectID") + 1;
                // Same guard for objects: with an ObjectID counter of 100 and a table maximum of
                // 120, numbering starts at 121.
                int mobjid = DBMan.GetMaxInt("Objects", "ObjectID");
                if (mobjid >= objstart)
                    objstart = mobjid + 1;
                int cnt = 1;
                foreach (SpatialObject p in ALayer)
                {
                    UserAction action = _Progress.Update(cnt, ALayer.Count, "Polygon " + cnt + " of " + ALayer.Count);
                    cnt++;
                    if (action == UserAction.Canceled)
                        break;
                    InsertQuery insObjects = new InsertQuery("Objects");
                    insObjects.Add("ObjectID", objstart);
                    insObjects.Add("LayerID", layerid);
                    insObjects.Add("DataLinkID", 0);
                    insObjects.Add("PointTableID", 1);
                    insObjects.Add("ExtraID", 0);
                    insObjects.Add("ObjectType", 1);
                    insObjects.Add("North", p.Mbr.ymax);
                    insObjects.Add("West", p.Mbr.xmin);
                    insObjects.Add("South", p.Mbr.ymin);
                    insObjects.Add("East", p.Mbr.xmax);
                    insObjects.Add("Tag", 0);
                    insObjects.Add("stLineStyle", 0);
                    insObjects.Add("stLineWidth", 1);
                    int fillcolor = p.Style.FillColor.B * 65536 + p.Style.FillColor.G * 256 + p.Style.FillColor.R;
                    int bndcolor = p.Style.BndColor.B * 65536 + p.Style.BndColor.G * 256 + p.Style.BndColor.R;
                    insObjects.Add("stLineColor", bndcolor);
                    insObjects.Add("stFillStyle", 11);
                    insObjects.Add("stFillColor", fillcolor);
                    insObjects.Add("stFillChar", "!");
                    insObjects.Add("stFontID", 69);
                    insObjects.Add("stFontColor", 0);
                    insObjects.Add("stFontHeight", 35);
                    insObjects.Add("stFontUnits", 0);
                    insObjects.Add("stFontOrientation", 0);
                    insObjects.Add("stFontEscapement", 0);
                    insObjects.Add("stFontStyle", 0);
                    insObjects.Add("ClientID", DBMan.ClientID);
                    DBMan.Exec(insObjects);
                    int pidx = 0;
                    for (; pidx < p.Boundary.Count; pidx++)
                    {
                        Pt point = p.Boundary[pidx];
                        InsertQuery insPoints3d = new InsertQuery("Points3d");
                        insPoints3d.Add("PointID", pidx);
                        insPoints3d.Add("ObjectID", objstart);
                        insPoints3d.Add("X", point.x);
                        insPoints3d.Add("Y", point.y);
                        insPoints3d.Add("Z", 0);
                        DBMan.Exec(insPoints3d);
                    }
                    // Same hole layout as the tag-based overload: a marker row at (999, 999), then
                    // the hole's points, with PointIDs continuing from the boundary.
                    if (p.HaveHoles)
                    {
                        foreach (Ring hole in p)
                        {
                            InsertQuery insPoints3d = new InsertQuery("Points3d");
                            insPoints3d.Add("PointID", pidx++);
                            insPoints3d.Add("ObjectID", objstart);
                            insPoints3d.Add("X", 999);
                            insPoints3d.Add("Y", 999);
                            insPoints3d.Add("Z", 0);
                            DBMan.Exec(insPoints3d);
                            for (int k = 0; k < hole.Count; k++)
                            {
                                Pt point = hole[k];
                                insPoints3d = new InsertQuery("Points3d");
                                insPoints3d.Add("PointID", pidx++);
                                insPoints3d.Add("ObjectID", objstart);
                                insPoints3d.Add("X", point.x);
                                insPoints3d.Add("Y", point.y);
                                insPoints3d.Add("Z", 0);
                                DBMan.Exec(insPoints3d);
                            }
                        }
                    }
                    objstart++;
                }
                if (ALayer.MetaData != null)
                {
                    DBMetaData.Save(ALayer.UID, ALayer.MetaData);
                }
                DBMan.SetLastID("ObjectID", objstart);
            }
            catch (Exception e)
            {
                Log.Err("Failed to Save Layer Boundaries in DB.", e);
                return -1;
            }
            // Failures are logged and give -1; a completed save gives 0.
            return 0;
        }

        /// <summary>
        /// Looks up a layer group by its description and returns its map ID, group ID and, when
        /// stored, its ServerGUID; returns null when no row matches.
        /// </summary>
        public static LayerGroupRef GetLayerGroup(string ADescription)
        {
            LayerGroupRef ret = null;
            DataRow dr=null;
            // On SQL Server the group must belong to a map of the current DBMan.ClientID, found
            // through the join with Maps; otherwise the first LayerGroups row with that
            // description is taken, with no client filter.
            if (DBMan.IsMSSQL)
            {
                DataTable dret=DBMan.MapSelect("SELECT Maps.MapID, Maps.ClientID, LayerGroups.LayerGroupID, LayerGroups.ServerGUID " +
    "FROM LayerGroups INNER JOIN Maps ON LayerGroups.MapID=Maps.MapID " +
    "WHERE Maps.ClientID=" + DBMan.ClientID.ToString() + " AND LayerGroups.[Description]=" + DBMan.Quote(ADescription));
                // Only the first matching row is used when several groups share the description.
                if (dret.Rows.Count > 0)
                    dr = dret.Rows[0];
            }
            else
            {
                dr = DBMan.SelectFirst("LayerGroups", "WHERE [Description]=" + DBMan.Quote(ADescription));
            }
            if (dr != null)
            {
                ret = new LayerGroupRef(ADescription);
                ret.MapID = new DBInt(dr["MapID"]);
                ret.LayerGroupID = new DBInt(dr["LayerGroupID"]);
                // When ServerGUID is null the UID stays as LayerGroupRef sets it; otherwise the
                // column must hold a GUID string, since new Guid throws on any other format.
                if (dr["ServerGUID"]!=DBNull.Value)
                {
                    ret.UID = new Guid((string)dr["ServerGUID"]);
                }
            }
            return ret;
        }
        /// <summary>
        /// Inserts a new LayerGroups row and returns a reference to it without checking for an
        /// existing group of the same description; Save(PolygonLayer, string) calls GetLayerGroup
        /// first and creates a group only when that returns null.
        /// </summary>
        public static LayerGroupRef CreateLayerGroup(string ADescription, MBR AnMbrWGS)
        {
            // The ID is the counter plus one, raised past the table's highest LayerGroupID when
            // needed: a counter of 5 and a maximum of 9 give 10.
            int layergroupid = DBMan.GetLastID("LayerGroup") + 1;
            int maxid = DBMan.GetMaxInt("LayerGroups", "LayerGroupID");
            if (maxid >= layergroupid)
                layergroupid = maxid + 1;
            // Outside SQL Server this fixed map ID is used as is; on SQL Server it is replaced by
            // the MapID of the first Maps row for the current client.
            int mapid = 1569;
            DataRow dr;
            if (DBMan.IsMSSQL)
            {
                dr = DBMan.SelectFirst("Maps", "WHERE ClientID=" + DBMan.ClientID.ToString());
                mapid = new DBInt(dr["MapID"]);
            }
            MBR mbr = AnMbrWGS;
            // With no extent given, the group gets bounds from -9999999999 to 9999999999 on both
            // axes.
            if (mbr == null)
                mbr = new MBR(new Pt(-9999999999, -9999999999), new Pt(9999999999, 9999999999));
            LayerGroupRef ret = new LayerGroupRef(ADescription);
            ret.MapID = mapid;
            ret.LayerGroupID = layergroupid;
            InsertQuery insLayerGroup = new InsertQuery("LayerGroups");
            insLayerGroup.Add("LayerGroupID", layergroupid);
            insLayerGroup.Add("MapID", mapid);
            insLayerGroup.Add("CustomID", 0);
            insLayerGroup.Add("Description", ADescription);
            insLayerGroup.Add("HasData", 0);
            insLayerGroup.Add("Report", 0);
            insLayerGroup.Add("ManualLoading", 0);
            insLayerGroup.Add("LayersLocked", false);
            insLayerGroup.Add("North", mbr.ymax);
            insLayerGroup.Add("West", mbr.xmin);
            insLayerGroup.Add("South", mbr.ymin);
            insLayerGroup.Add("East", mbr.xmax);
            insLayerGroup.Add("ClientID", DBMan.ClientID);
            DBMan.Exec(insLayerGroup);
            // The counter is advanced only once Exec has returned for the insert.
            DBMan.SetLastID("LayerGroup", layergroupid);
            return ret;
        }
        /// <summary>
        /// Saves ALayer into the group with this description, creating the group when GetLayerGroup
        /// finds none, and returns the private Save's result (0 or -1). The lookup and group
        /// creation run outside any try, so their exceptions reach the caller rather than becoming
        /// -1.
        /// </summary>
        public static int Save(PolygonLayer ALayer, string ALayerGroup)
        {
            LayerGroupRef lgref = DBLayer.GetLayerGroup(ALayerGroup);
            if (lgref==null)
                lgref=CreateLayerGroup(ALayerGroup, ALayer.MbrWGS);
            return Save(lgref.MapID, lgref.LayerGroupID, ALayer);
        }
        /// <summary>
        /// Rebuilds a polygon layer from the Layers row with this ID and returns null when that row
        /// does not exist. Objects of ObjectType 1 become polygons in ObjectID order, their
        /// vertices are read from Points3d in PointID order, and metadata is loaded by the layer
        /// UID.
        /// </summary>
        public static PolygonLayer Load(int ALayerID)
        {
            DataRow layerRow = DBMan.Select("Layers", "LayerID", ALayerID);
            if (layerRow == null)
                return null;
            PolygonLayer ret = new PolygonLayer();
            int lid = new DBInt(layerRow["LayerID"]);
            ret.Name = (string)layerRow["Description"];
            // A missing ServerGUID is filled with a new GUID that is written back to the Layers
            // row, so loading can change the database and later loads return the same UID.
            if (layerRow["ServerGUID"]!=DBNull.Value)
            {
                ret.UID = new Guid((string)layerRow["ServerGUID"]);
            }
            else
            {
                ret.UID = Guid.NewGuid();
                UpdateQuery upl = new UpdateQuery("Layers", "WHERE [LayerID]=" + lid.ToString());
                upl.Add("ServerGUID", ret.UID);
                DBMan.Exec(upl);
            }
            DataTable dtmain = DBMan.Select("Objects", "WHERE [LayerID]=" + lid + " AND [ObjectType]=" + 1 + " ORDER BY [ObjectID]");
            foreach (DataRow rmain in dtmain.Rows)
            {
                int objid = new DBInt(rmain["ObjectID"]);
                // Objects with fewer than three Points3d rows are skipped entirely.
                DataTable dtpoints=DBMan.Select("Points3d", "WHERE [ObjectID]=" + objid + " ORDER BY [PointID]");
                if (dtpoints.Rows.Count >= 3)
                {
                    Pt[] pts = new Pt[dtpoints.Rows.Count];
                    System.Collections.ArrayList hidx = new System.Collections.ArrayList();
                    for (int i = 0; i < pts.Length; i++)
                    {
                        // X and Y are read by position as the third and fourth Points3d columns
                        // and cast straight to double, so those columns must come back as non-null
                        // doubles.
                        pts[i] = new Pt((double)dtpoints.Rows[i][2], (double)dtpoints.Rows[i][3]);
                        // Any point at exactly (999, 999) is taken as a hole marker, matching the
                        // row Save writes before each hole.
                        if (pts[i].x == 999 && pts[i].y == 999)
                        {
                            hidx.Add(i); // Found separator, remember its position
                        }
                    }
                    SpatialObject p = null;
                    if (hidx.Count>0) // Multiring polygon
                    {
                        // The outer ring holds the points before the first marker: Ring is built
                        // with that count and filled from pts. If fewer than three points come
                        // before the first marker, the whole object is dropped by continue.
                        Ring r = new Ring((int)hidx[0]);
                        if (r.Count < 3)
                            continue; // not a valid polygon
                        for (int i=0; i<r.Count; i++)
                            r[i]=pts[i];
                        r.UpdateMBR();
                        p=new SpatialObject(r);
                        int idx=1;
                        // Worked trace: rows 0-3 are the boundary, 4 the marker and 5-7 the hole.
                        // hidx is [4], then [4, 8] once the end index is appended; prvpt starts at
                        // 5, npt is 8 and pcnt is 3, so points 5-7 form the hole.
                        int prvpt = ((int)hidx[0]) + 1;
                        // Each hole runs from its separator to the next one; the end of the
                        // points closes the last hole.
                        hidx.Add(pts.Length);
                        while (idx < hidx.Count)
                        {
                            int npt = (int)hidx[idx++];
                            int pcnt = npt - prvpt;
                            // Holes with two or fewer points are skipped while the outer ring and
                            // the other holes are kept; prvpt still moves past the next marker.
                            if (pcnt>2)
                            {
                                r=new Ring(pcnt);
                                for (int i=0; i<pcnt; i++)
                                    r[i]=pts[i+prvpt];
                                r.UpdateMBR();
                                p.AddHole(r);
                            }
                            prvpt=npt+1;
                        }
                    }
                    else
                    {
                        // Without markers, every point belongs to one ring.
                        Ring r=new Ring(pts);
                        r.UpdateMBR();
                        p = new SpatialObject(r);
                    }
                    // Each polygon starts from a fresh StdPolygonStyle; only fill and boundary
                    // colours are taken from the row, and its other st columns are not read.
                    p.Style = new StdPolygonStyle();
                    object ostfillstyle = rmain["stFillStyle"];
                    int fillstyle = -1;
                    if (ostfillstyle != DBNull.Value)
                        fillstyle = new DBInt(ostfillstyle);
                    object ostfillcolor = rmain["stFillColor"];
                    object ostlinecolor = rmain["stLineColor"];
                    // Fill is turned on only for a non-null colour with a fill style above 0 and
                    // not 1; a null style counts as -1 and leaves fill as StdPolygonStyle sets it.
                    if (fillstyle > 0 && fillstyle != 1 && ostfillcolor != DBNull.Value)
                    {
                        int fillcolor = new DBInt(ostfillcolor);
                        // Unpacks the layout Save writes, red in the low byte: 33023 gives R =
                        // 33023 & 0xff = 255, G = (33023 & 0xff00) >> 8 = 128 and B = 0. The
                        // three-argument Color.FromArgb makes the colour fully opaque.
                        p.Style.FillColor = Color.FromArgb(fillcolor & 0xff, (fillcolor & 0xff00) >> 8, (fillcolor & 0xff0000) >> 16);
                        p.Style.UseFill = true;
                    }
                    if (ostlinecolor != DBNull.Value)
                    {
                        // Any stored line colour, even 0, turns the boundary on.
                        p.Style.ShowBnd = true;
                        int bndcolor = new DBInt(ostlinecolor);
                        p.Style.BndColor = Color.FromArgb(bndcolor & 0xff, (bndcolor & 0xff00) >> 8, (bndcolor & 0xff0000) >> 16);
                    }
                    ret.Add(p);
                }
            }
            // Metadata is looked up by the UID, which is the new GUID when one was just created
            // above.
            ret.MetaData = DBMetaData.Load(ret.UID);
            return ret;
        }
        /// <summary>
        /// Builds a point layer from objects of ObjectType 3 with PointTableID 1, whose positions
        /// are in Points3d, and returns null when the Layers row does not exist. Text is optional
        /// and is found through the object's ExtraID in Points3dText.
        /// </summary>
        public static PointLayer LoadPointLayer(int ALayerID)
        {
            DataRow layerRow = DBMan.Select("Layers", "LayerID", ALayerID);
            if (layerRow == null)
                return null;
            PointLayer ret = new PointLayer();
            int lid = new DBInt(layerRow["LayerID"]);
            ret.Name = (string)layerRow["Description"];
            if (layerRow["ServerGUID"] != DBNull.Value)
            {
                ret.UID = new Guid((string)layerRow["ServerGUID"]);
            }
            else
            {
                ret.UID = Guid.NewGuid();
                UpdateQuery upl = new UpdateQuery("Layers", "WHERE [LayerID]=" + lid.ToString());
                upl.Add("ServerGUID", ret.UID);
                DBMan.Exec(upl);
            }
            string sql = "SELECT Objects.ObjectID AS [ObjID], " +
    "Objects.ExtraID AS [ExtraID], " +
    "Points3d.X AS [X], Points3d.Y AS [Y], Points3d.Z as [Z], Points3dText.Text as [Txt], " +
    "Objects.stLineWidth AS [LineWidth], Objects.stLineColor AS [LineColor], " +
    "Objects.stFillStyle AS [FillStyle], Objects.stFillColor AS [FillColor], Objects.stFontColor AS [FontColor] " +
"FROM (Objects " +
"LEFT JOIN Points3d " +
    "ON Objects.ObjectID=Points3d.ObjectID) " +
"LEFT JOIN Points3dText " +
    "ON Objects.ExtraID = Points3dText.ObjectID " +
"WHERE Objects.LayerID=" + lid + " " +
    "AND Objects.PointTableID=1 " +
    "AND Objects.ObjectType=3";
            // Each result row becomes one Pt3Text, so an object with several Points3d rows gives
            // several points; the query has no ORDER BY, so rows come in whatever order the
            // database returns.
            DataTable dtmain = DBMan.MapSelect(sql);
            foreach (DataRow rmain in dtmain.Rows)
            {
                // A missing text becomes an empty string.
                string txt = "";
                if (rmain["Txt"] != DBNull.Value)
                {
                    txt = (string)rmain["Txt"];
                }
                // X and Y are cast straight to double, so every returned row must carry non-null
                // double coordinates.
                Pt3Text p3t = new Pt3Text((double)rmain["X"], (double)rmain["Y"], txt);
                if (rmain["LineWidth"]!=DBNull.Value)
                {
                    p3t.Style.LineWidth = new DBInt(rmain["LineWidth"]);
                }
                if (rmain["LineColor"] != DBNull.Value)
                {
                    // The stored column value is turned into a Color through DBColor's explicit
                    // conversion, not through the byte masks that Load uses.
                    p3t.Style.BndColor = (Color)new DBColor(rmain["LineColor"]);
                }
                if (rmain["FillColor"] != DBNull.Value)
                {
                    p3t.Style.FillColor = (Color)new DBColor(rmain["FillColor"]);
                }
                if (rmain["FontColor"] != DBNull.Value)
                {
                    p3t.Style.FillColor = (Color)new DBColor(rmain["FontColor"]);
                }
                ret.Add(p3t);
            }
            // Point layers are marked visible here; the polygon and line loaders leave Visible as
            // the new layer sets it.
            ret.Visible = true;
            return ret;
        }
        /// <summary>
        /// Builds one point layer from two kinds of objects: ObjectType 6 with PointTableID 2,
        /// whose position and text come from Points3dText, and ObjectType 5 with PointTableID 1,
        /// whose position comes from Points3d and which has no text. Returns null when the Layers
        /// row does not exist.
        /// </summary>
        public static PointLayer LoadPointTextLayer(int ALayerID)
        {
            DataRow layerRow = DBMan.Select("Layers", "LayerID", ALayerID);
            if (layerRow == null)
                return null;
            PointLayer ret = new PointLayer();
            int lid = new DBInt(layerRow["LayerID"]);
            ret.Name = (string)layerRow["Description"];
            if (layerRow["ServerGUID"] != DBNull.Value)
            {
                ret.UID = new Guid((string)layerRow["ServerGUID"]);
            }
            else
            {
                ret.UID = Guid.NewGuid();
                UpdateQuery upl = new UpdateQuery("Layers", "WHERE [LayerID]=" + lid.ToString());
                upl.Add("ServerGUID", ret.UID);
                DBMan.Exec(upl);
            }
            // UNION, unlike UNION ALL, drops rows that are identical in every column, so duplicate
            // joined rows appear once; NULL AS Txt gives both halves the same column list.
            string sql = 
"SELECT Objects.ObjectID AS ObjID, Points3dText.X, Points3dText.Y, Points3dText.Z, Points3dText.Text AS Txt, " +
    "Objects.stLineWidth AS LineWidth, Objects.stLineColor AS LineColor, " +
    "Objects.stFillStyle AS FillStyle, Objects.stFillColor AS FillColor, " +
    "Objects.stFontColor AS FontColor, Objects.PointTableID, Objects.ObjectType " +
    "FROM   Objects LEFT OUTER JOIN " +
    "Points3dText ON Objects.ObjectID = Points3dText.ObjectID " +
    "WHERE        (Objects.LayerID=" + lid + ") AND (Objects.PointTableID = 2) AND (Objects.ObjectType = 6) " +
"UNION " +
"SELECT Objects_1.ObjectID AS ObjID, Points3d.X, Points3d.Y, Points3d.Z, NULL AS Txt, " +
    "Objects_1.stLineWidth AS LineWidth, Objects_1.stLineColor AS LineColor, " +
    "Objects_1.stFillStyle AS FillStyle, Objects_1.stFillColor AS FillColor, " +
    "Objects_1.stFontColor AS FontColor, Objects_1.PointTableID, Objects_1.ObjectType " +
    "FROM Objects AS Objects_1 LEFT OUTER JOIN " +
    "Points3d ON Objects_1.ObjectID = Points3d.ObjectID " +
    "WHERE (Objects_1.LayerID=" + lid + ") AND (Objects_1.PointTableID = 1) AND (Objects_1.ObjectType = 5)";
            DataTable dtmain = DBMan.MapSelect(sql);
            foreach (DataRow rmain in dtmain.Rows)
            {
                string txt = "";
                if (rmain["Txt"] != DBNull.Value)
                {
                    txt = (string)rmain["Txt"];
                }
                Pt3Text p3t = new Pt3Text((double)rmain["X"], (double)rmain["Y"], txt);
                if (rmain["LineWidth"] != DBNull.Value)
                {
                    p3t.Style.LineWidth = new DBInt(rmain["LineWidth"]);
                }
                if (rmain["LineColor"] != DBNull.Value)
                {
                    p3t.Style.BndColor = (Color)new DBColor(rmain["LineColor"]);
                }
                if (rmain["FillColor"] != DBNull.Value)
                {
                    p3t.Style.FillColor = (Color)new DBColor(rmain["FillColor"]);
                }
                if (rmain["FontColor"] != DBNull.Value)
                {
                    p3t.Style.FillColor = (Color)new DBColor(rmain["FontColor"]);
                }
                // ObjectType 6 rows draw neither fill nor boundary; ObjectType 5 rows draw both.
                if (new DBInt(rmain["ObjectType"])==6) // Arrow
                {
                    p3t.Style.UseFill=false;
                    p3t.Style.ShowBnd=false;
                }
                else
                {
                    p3t.Style.UseFill = true;
                    p3t.Style.ShowBnd = true;
                }
                // Only points with non-empty text show a label, and each type 5 point has the
                // empty text set above.
                p3t.Style.ShowLabel = p3t.Text.Length > 0;
                ret.Add(p3t);
            }
            ret.Visible = true;
            return ret;
        }
        /// <summary>
        /// Builds a line layer from objects of ObjectType 2 that have at least two Points3d rows,
        /// taken in PointID order, and returns null when the Layers row does not exist. No hole
        /// markers are looked for, so every point goes into the one line.
        /// </summary>
        public static LineLayer LoadLineLayer(int ALayerID)
        {
            DataRow layerRow = DBMan.Select("Layers", "LayerID", ALayerID);
            if (layerRow == null)
                return null;
            LineLayer ret = new LineLayer();
            int lid = new DBInt(layerRow["LayerID"]);
            ret.Name = (string)layerRow["Description"];
            if (layerRow["ServerGUID"] != DBNull.Value)
            {
                ret.UID = new Guid((string)layerRow["ServerGUID"]);
            }
            else
            {
                ret.UID = Guid.NewGuid();
                UpdateQuery upl = new UpdateQuery("Layers", "WHERE [LayerID]=" + lid.ToString());
                upl.Add("ServerGUID", ret.UID);
                DBMan.Exec(upl);
            }
            DataTable dtmain = DBMan.Select("Objects", "WHERE [LayerID]=" + lid + " AND [ObjectType]=" + 2 + " ORDER BY [ObjectID]");
            foreach (DataRow rmain in dtmain.Rows)
            {
                int objid = new DBInt(rmain["ObjectID"]);
                DataTable dtpoints = DBMan.Select("Points3d", "WHERE [ObjectID]=" + objid + " ORDER BY [PointID]");
                if (dtpoints.Rows.Count >= 2)
                {
                    Line l = new Line();
                    for (int i=0; i<dtpoints.Rows.Count; i++)
                    {
                        // Same positional columns as Load: the third and fourth Points3d columns
                        // give X and Y.
                        Pt p = new Pt((double)dtpoints.Rows[i][2], (double)dtpoints.Rows[i][3]);
                        l.Add(p);
                    }
                    l.UpdateMBR();
                    // Lines use StdPolygonStyle with the same fill and line-colour rules as
                    // polygons, and colours are unpacked with red in the low byte.
                    l.Style = new StdPolygonStyle();
                    object ostfillstyle = rmain["stFillStyle"];
                    int fillstyle = -1;
                    if (ostfillstyle != DBNull.Value)
                        fillstyle = new DBInt(ostfillstyle);
                    object ostfillcolor = rmain["stFillColor"];
                    object ostlinecolor = rmain["stLineColor"];
                    if (fillstyle > 0 && fillstyle != 1 && ostfillcolor != DBNull.Value)
                    {
                        int fillcolor = new DBInt(ostfillcolor);
                        l.Style.FillColor = Color.FromArgb(fillcolor & 0xff, (fillcolor & 0xff00) >> 8, (fillcolor & 0xff0000) >> 16);
                        l.Style.UseFill = true;
                    }
                    if (ostlinecolor != DBNull.Value)
                    {
                        l.Style.ShowBnd = true;
                        int bndcolor = new DBInt(ostlinecolor);
                        l.Style.BndColor = Color.FromArgb(bndcolor & 0xff, (bndcolor & 0xff00) >> 8, (bndcolor & 0xff0000) >> 16);
                    }
                    ret.Add(l);
                }
            }

            return ret;
        }
    }
}
