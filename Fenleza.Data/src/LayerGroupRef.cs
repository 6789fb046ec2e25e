/*
 * Holds a layer group's map ID, group ID, UID and description; new instances get a fresh Guid and
 * group ID -1.
 */
using System;

using MelviDex;

namespace Fenleza.Data
{
    public class LayerGroupRef
    {
        public int MapID;
        public int LayerGroupID;
        public Guid UID;
        public string Description;

        public bool IsValid
        {
            // Because both constructors set LayerGroupID to -1, a new reference stays invalid
            // until a non-negative group ID is assigned.
            get { return MapID >= 0 && LayerGroupID >= 0 && Description.Length > 0; }
        }

        public LayerGroupRef()
        {
            Create(1568, -1, Guid.NewGuid(), "New Layer Group");
        }

        public LayerGroupRef(string ADescription)
        {
            Create(1568, -1, Guid.NewGuid(), ADescription);
        }

        private void Create(int AMapID, int AGroupID, Guid AnUID, string ADescription)
        {
            MapID = AMapID;
            LayerGroupID = AGroupID;
            UID = AnUID;
            Description = ADescription;
        }

        public override string ToString()
        {
            return Description + " ,ID=" + LayerGroupID.ToString();
        }
    }
}
