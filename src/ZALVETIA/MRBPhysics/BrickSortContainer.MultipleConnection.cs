/*
 * Sorts simulated bricks into buckets by how many of their up and down connections still lack
 * computed force and torque, and returns the next brick to process. Counts above two share one
 * bucket, so at most two buckets exist, keyed 1 and 2. They are kept in ascending order, so bricks
 * with one unresolved connection are served first. Each brick stores its own linked-list node, so
 * RemoveBrick and UpdateBrick unlink it directly without searching. Anchors and bricks with no
 * unresolved connections are never stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ZALVETIA.MRBPhysics
{
    //-------------------------------------------------------------------------
    public class BrickSortContainer
    {
        //---------------------------------------------------------------------
        private class BrickList
        {
            /// <summary>
            /// Bucket key, either 1 or 2, where 2 also holds every brick with more than two
            /// unresolved connections.
            /// </summary>
            public int                     connectionCount;
            /// <summary>
            /// Bricks whose unresolved connections all lie on one side, only up or only down. When
            /// separation is off, this list holds every brick in the bucket.
            /// </summary>
            public LinkedList<TelroDex.SimulatedBrick> borderBricks;
            /// <summary>
            /// Bricks with unresolved connections both up and down. It is only filled when
            /// middleAndBorderSeperate is true.
            /// </summary>
            public LinkedList<TelroDex.SimulatedBrick> middleBricks;

            //---------------------------------------------------------------------
            public BrickList(int connectionCount)
            {
                this.connectionCount = connectionCount;
                this.borderBricks    = new LinkedList<TelroDex.SimulatedBrick>();
                this.middleBricks    = new LinkedList<TelroDex.SimulatedBrick>();
            }
        }

        //---------------------------------------------------------------------
        private List<BrickList> brickLists = new List<BrickList>();

        //---------------------------------------------------------------------
        public bool middleAndBorderSeperate
        {
            // When false, every stored brick goes to borderBricks and middleBricks stays empty.
            get;
            set;
        }

        //---------------------------------------------------------------------
        public void Clear()
        {
            // Only the lists are emptied; bucket objects survive. LinkedList.Clear detaches the
            // nodes, so each brick's stale BrickListNode has a null List, which RemoveBrick
            // tolerates.
            for (int i = 0; i < brickLists.Count; i++)
            {
                BrickList brickList = brickLists[i];
                brickList.borderBricks.Clear();
                brickList.middleBricks.Clear();
            }
        }

        //---------------------------------------------------------------------
        public void AddBrick(TelroDex.SimulatedBrick brick)
        {
            if (brick.IsAnchor)
            {
                return;
            }

            // Example: one unresolved up and two unresolved down give count 3, which lands in
            // bucket 2, and in the middle list when separation is on.
            int countUp   = brick.connectionsUp.  Count(x => _IsUnresolvedConnection(x));
            int countDown = brick.connectionsDown.Count(x => _IsUnresolvedConnection(x));
            int count     = countUp + countDown;


            // A brick whose connections are all resolved is dropped here, so after UpdateBrick it
            // simply leaves the container.
            if (count == 0)
            {
                return;
            }

            BrickList brickList = _GetBrickList(count);
            LinkedList<TelroDex.SimulatedBrick> list;

            // Example: countUp 2 and countDown 0 give count 2, which equals countUp, so the brick
            // goes to the border list.
            if (!middleAndBorderSeperate || (countUp == count || countDown == count))
            {
                list = brickList.borderBricks;
            }
            else
            {
                list = brickList.middleBricks;
            }

            // Appending here and reading Last in GetNextBrickInOrder makes each list last-in,
            // first-out.
            brick.BrickListNode = list.AddLast(brick);
        }

        //---------------------------------------------------------------------
        private static bool _IsUnresolvedConnection(BrickConnection x)
        {
            return !x.IsForceAndTorqueComputed;
        }

        //---------------------------------------------------------------------
        public void UpdateBrick(TelroDex.SimulatedBrick brick)
        {
            // Removing first keeps a brick from sitting in two lists at once and moves it to the
            // bucket that matches its current count.
            RemoveBrick(brick);
            AddBrick   (brick);
        }

        //---------------------------------------------------------------------
        public void RemoveBrick(TelroDex.SimulatedBrick brick)
        {
            // A node already unlinked has a null List and is skipped.
            if (brick.BrickListNode != null)
            {
                if (brick.BrickListNode.List != null)
                {
                    brick.BrickListNode.List.Remove(brick.BrickListNode);
                }
            }
        }

        //---------------------------------------------------------------------
        public TelroDex.SimulatedBrick GetNextBrickInOrder(out bool singleConnection)
        {
            // Ascending bucket order means count-1 bricks come before count-2 bricks; within a
            // bucket, border bricks come before middle bricks.
            for (int i = 0; i < brickLists.Count; i++)
            {
                BrickList brickList = brickLists[i];
                if (brickList.borderBricks.Count > 0)
                {
                    // True only for the count-1 bucket.
                    singleConnection = (brickList.connectionCount == 1);
                    // The brick stays in its list, so the caller must remove or update it, or the
                    // same brick comes back on the next call.
                    return brickList.borderBricks.Last.Value;
                }

                if (brickList.middleBricks.Count > 0)
                {
                    singleConnection = (brickList.connectionCount == 1);
                    return brickList.middleBricks.Last.Value;
                }
            }

            // All lists are empty: the method returns null and reports no single connection.
            singleConnection = false;
            return null;
        }

        //---------------------------------------------------------------------
        private BrickList _GetBrickList(int connectionCount)
        {
            if (connectionCount > 2)
            {
                // Bricks with 3, 4 or more unresolved connections therefore report
                // singleConnection as false.
                connectionCount = 2; // all with more than two connections are computed together
            }

            BrickList brickList = brickLists.FirstOrDefault(x => x.connectionCount == connectionCount);
            if (brickList == null)
            {
                brickList = new BrickList(connectionCount);
                brickLists.Add(brickList);

                brickLists.Sort((x, y) => x.connectionCount - y.connectionCount);
            }

            return brickList;
        }
    }
}
