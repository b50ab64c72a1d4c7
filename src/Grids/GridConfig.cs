/*
 * Holds the selected grid type, GridType6 by default. For each default grid type it also keeps a
 * map from slot number to channel Guid, created empty so that indexing by those types always finds
 * an entry.
 */
using System;
using System.Collections.Generic;

namespace CameraView.Grids
{
    public class GridConfig
    {
        private GridTypes _gridType = GridTypes.GridType6;
        public GridTypes GridType { get { return _gridType; } set { _gridType = value; } }

        public Dictionary<GridTypes, Dictionary<int, Guid>> GridsChannels = new Dictionary<GridTypes, Dictionary<int, Guid>>();
        
        public GridConfig()
        {
            foreach (GridTypes gridType in GridTypesHelper.GridTypesAllowedByDefault)
                GridsChannels.Add(gridType, new Dictionary<int, Guid>());
        }
    }
}
