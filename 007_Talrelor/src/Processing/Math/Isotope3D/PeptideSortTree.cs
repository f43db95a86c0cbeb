using System;
using System.Collections.Generic;
using System.Linq;

using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Holds sorted peptide lists in a balanced binary tree, and reads them back as one merged
    /// list, best first, without re-sorting.
    /// </summary>
    public class PeptideSortTree
    {
        private Node topNode;

        /// <summary>
        /// Compare the Peptide class
        /// </summary>
        /// <param name="left">left-hand side operand</param>
        /// <param name="right">right-hand side operand</param>
        /// <returns>standard comparison value: 0, if all operands are equal
        /// negative value, if the left Peptide ranks above the right
        /// positive value, if the left Peptide ranks below the right </returns>
        public static int Compare(Peptide left, Peptide right)
        {
            // Ties are broken in this order: higher Score, then more NumIons, then higher Counts,
            // then lower first-isotope index. Only full equality returns 0, so the ordering stays
            // consistent.
            if (left.Score == right.Score)
            {
                if (left.NumIons == right.NumIons)
                {
                    if (right.Counts == left.Counts)
                    {
                        //resolve conflicts so that a consisitent ordering is returned
                        if (left.FiducialCharge.FirstIsotope.IsotopeIndex == right.FiducialCharge.FirstIsotope.IsotopeIndex)
                        {
                            return 0;
                        }
                        else
                        {
                            // The raw difference is returned, so its size has no meaning, only its
                            // sign.
                            return left.FiducialCharge.FirstIsotope.IsotopeIndex - right.FiducialCharge.FirstIsotope.IsotopeIndex;
                        }
                    }
                    else
                    {
                        //larger count is "greater"
                        return System.Math.Sign(right.Counts - left.Counts);
                    }
                }

                //right.NumIons more to less sorting
                return right.NumIons - left.NumIons;
            }
            else
            {
                //right.score, more to less sorting
                return System.Math.Sign(right.Score - left.Score);
            }
        }

        /// <summary>
        /// Test wither the left-hand side operand is greater than the right-hand side operand
        /// </summary>
        /// <param name="left">left-hand side operand</param>
        /// <param name="right">right-hand side operand</param>
        /// <returns>true, if the left is greater than the right</returns>
        public static bool IsGreaterThan(Peptide left, Peptide right)
        {
            // A null means the list is exhausted. Any real peptide beats it, and two nulls are not
            // greater.
            if (left == null)
            {
                return false;
            }

            if (right == null)
            {
                return true;
            }

            if (Compare(left, right) < 0)
            {
                return true;
            }

            return false;
        }

        //defines methods needed for traversing the tree
        public interface ICursor
        {
            //returns the current Peptide
            Peptide Current { get; }

            //traverse the tree
            bool MoveNext();
        }

        /// <summary>
        /// Reads from the current root. Lists merged later still show up, because each cursor
        /// checks the node version.
        /// </summary>
        public ICursor GetCursor()
        {
            return new Cursor(topNode);
        }

        //defines a cursor that traverses the tree from greater to lesser sorted order
        private class Cursor : ICursor
        {
            //we keep track of which node we're in
            Node curNode;

            //the current member
            Peptide current;

            //which member we're pointing to
            int index;

            //if we're at the top of the list, we have to keep track of the position
            private enum TopNodePosition
            {
                EMPTY,
                UNKNOWN,
                CENTER,
                LEFT,
                RIGHT
            }

            //cursor for the node that's left of us
            Cursor LeftCursor;

            //cursor for the node that's right of us
            Cursor RightCursor;


            /// <summary>
            /// Caches the peeked value so that repeated peeks do not advance the child cursors.
            /// </summary>
            Peptide peeked; //use the peekNext to cache the next to pop off top of the stack so to not mess up the depth logic

            //We keep track of the version of the node that the cursor was built from. When a list is merged into the node
            //while we're enumerating, the version changes and cursors for the new subtrees are created.

            uint nodeVersion = 0xFFFFFFFF;   

            //Which part/position of the node are we in
            TopNodePosition position = TopNodePosition.UNKNOWN;


            public Cursor(Node subject)
            {
                curNode = subject;
                nodeVersion = curNode.version;
                if (curNode.curList == null)
                {
                    LeftCursor = new Cursor(curNode.Left);
                    RightCursor = new Cursor(curNode.Right);
                }
            }

            //create a copy cursor
            Cursor NewCopyCursor(Node node)
            {
                return new Cursor(node)
                {
                    index = index,
                    current = current,
                    nodeVersion = nodeVersion,
                    peeked = peeked,
                    position = position,
                };
            }

            Peptide PeekNext()
            {
                // The node was merged after this cursor was built, so it may have turned from a
                // leaf into an interior node. The old leaf position is carried into a copy cursor
                // on the new left child, which now holds that list.
                if (nodeVersion != curNode.version)
                {
                    peeked = null;
                    //only create new cursors if we don't have one already and a new version arrives
                    if (LeftCursor == null)
                    {
                        // Child cursors are made only once. Later version changes below this node
                        // are picked up by the children themselves.
                        LeftCursor = NewCopyCursor(curNode.Left);
                        RightCursor = new Cursor(curNode.Right);
                    }
                }

                if (peeked == null)
                {
                    // A cursor already at its end is looked at again only if the node changed,
                    // because a merge may have added peptides.
                    if (position != TopNodePosition.EMPTY || nodeVersion != curNode.version)
                    {
                        if (curNode.curList != null)
                        {
                            if (index < curNode.curList.Count)
                            {
                                peeked = curNode.curList[index];
                                position = TopNodePosition.CENTER;
                            }
                        }
                        else
                        {
                            //both these cursors should still only show just the peek value
                            var leftVal = LeftCursor.PeekNext();
                            var rightVal = RightCursor.PeekNext();
                            // On ties the right side wins, since IsGreaterThan needs strictly
                            // greater.
                            if (IsGreaterThan(leftVal, rightVal))
                            {
                                peeked = leftVal;
                                position = TopNodePosition.LEFT;
                            }
                            else
                            {
                                peeked = rightVal;
                                position = TopNodePosition.RIGHT;
                            }
                        }
                    }
                }

                // The version is recorded only after the peek, so a merge detected above is
                // handled once.
                nodeVersion = curNode.version;

                if (peeked == null)
                {
                    position = TopNodePosition.EMPTY;
                }

                return peeked;
            }

            public bool MoveNext()
            {
                current = null;

                //get the next top node
                PeekNext();

                // Only the side that supplied the value advances. The other side keeps its cached
                // peek for the next comparison.
                current = peeked;
                peeked = null;

                switch (position)
                {
                    case TopNodePosition.CENTER:
                        index++;
                        break;

                    //right or left
                    case TopNodePosition.LEFT:
                        LeftCursor.MoveNext();
                        break;

                    case TopNodePosition.RIGHT:
                        RightCursor.MoveNext();
                        break;
                }

                // Returns false when every list is exhausted, and Current is then null.
                return current != null;
            }

            public Peptide Current
            {
                get { return current; }
            }
        }

        //defines a node for the PeptideSortTree
        private class Node
        {
            //null if this is a leaf node
            public List<Peptide> curList;


            //how deep this node is
            public uint depth = 1;


            //left subtree node
            public Node Left = null;


            //right subtree node
            public Node Right = null;


            //tracks the version of this node to see when its changed
            public uint version = 0;


            public Node(List<Peptide> pepList)
            {
                curList = pepList;
            }

            public void Merge(List<Peptide> pepList)
            {
                // Bumping the version tells every open cursor on this node to rebuild its view.
                version++;
                depth++;

                //if we're a leaf node, then become an interior node whose children hold the lists
                if (curList != null)
                {
                    // The existing list moves to the left child and the new one goes to the right.
                    // Cursors depend on this: the old position carries over to Left.
                    Left = new Node(curList);
                    Right = new Node(pepList);

                    curList = null;
                }
                else
                {
                    //find a subtree that has a shallower depth
                    if (Left.depth >= Right.depth)
                    {
                        Right.Merge(pepList);
                    }
                    else
                    {
                        Left.Merge(pepList);
                    }
                }
            }
        }


        /// <summary>
        /// newSortedList must already be sorted best first using Compare, because cursors only
        /// merge heads and never re-sort.
        /// </summary>
        public void Merge(List<Peptide> newSortedList)
        {
            topNode.Merge(newSortedList);
        }


        public PeptideSortTree(List<Peptide> sortedPepList)
        {
            topNode = new Node(sortedPepList);
        }
    }
}
