using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Holds information about a system node in the algebraic loop search tree.
    /// </summary>
    public class ModelTreeInfo
    {
        /// <summary>
        /// Fields are public and written by the loop search; this class only sets their starting
        /// values.
        /// </summary>
        public int Height;              // The height of the node in the tree
        public int LoopCount;           // The number of loops passing through the node
        public int TreeID;              // The identifier of the node
        private QModelSystem Sys;       // The system represented by the node
        public List<int> BackEdges;     // The back edges leaving the node

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sys">The system represented by the node.</param>
        /// <param name="id">The identifier of the node.</param>
        public ModelTreeInfo(QModelSystem sys, int id)
        {
            Height = 0;
            LoopCount = 0;
            TreeID = id;
            Sys = sys;
            BackEdges = new List<int>();
        }
    }
}
