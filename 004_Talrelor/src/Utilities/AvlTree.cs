using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talrelor.Utilities
{
	/// <summary>
	/// General Purpose, self balancing, binary search tree.
	/// 
	/// This tree offers a few iterator implementations for in-order,
	/// pre-order, and post-order traversals that are lazily evaluated.
	/// 
	/// All traversal modes should visit the nodes in the tree in O(n) time,
	/// with O(log n) space, where n is the number of nodes in the tree.
	/// </summary>
	/// <typeparam name="T">
	/// Data Structure to store in the tree.
	/// </typeparam>
	internal class AvlTree<T> : System.Collections.Generic.ICollection<T>, IDisposable
	{
		/// <summary>
		/// Each node keeps a back-reference to its owning tree so that RemoveNode can reject nodes
		/// that belong to a different tree.
		/// </summary>
		[DebuggerDisplay("Value = {Value.ToString()}")]
		private class AvlTreeNode :
			INode
		{
			#region Class Members
			public AvlTreeNode(AvlTree<T> tree, T value)
			{
				this.Tree = tree;
				this.Value = value;
			}
			#endregion

			#region Absractions
			/// <summary>
			/// Gets the child count.
			/// </summary>
			/// <value>The child count.</value>
			public int ChildCount
			{
				// Counts only direct children, from 0 to 2. RemoveNodeInternal uses it to pick the
				// single-child splice case.
				get
				{
					if (Left == null)
					{
						if (Right == null)
						{
							return 0;
						}
						else
						{
							return 1;
						}
					}
					else
					{
						if (Right == null)
						{
							return 1;
						}
						else
						{
							return 2;
						}
					}
				}
			}

			/// <summary>
			/// True if this node has a left node, false otherwise.
			/// </summary>
			/// <value><c>true</c> if this instance has left; otherwise, <c>false</c>.</value>
			public bool HasLeft
			{
				get { return !(Left == null); }
			}

			/// <summary>
			/// True if this node has a right node, false otherwise.
			/// </summary>
			/// <value><c>true</c> if this instance has right; otherwise, <c>false</c>.</value>
			public bool HasRight
			{
				get { return !(Right == null); }
			}
			/// <summary>
			/// Gets or sets the height.
			/// </summary>
			/// <value>The height.</value>
			public int Height { get; set; }
			/// <summary>
			/// Gets a value indicating whether this instance is leaf.
			/// </summary>
			/// <value><c>true</c> if this instance is leaf; otherwise, <c>false</c>.</value>
			public bool IsLeaf
			{
				get { return Left == null && Right == null; }
			}

			/// <summary>
			/// Gets a value indicating whether this instance is left child.
			/// </summary>
			/// <value><c>true</c> if this instance is left child; otherwise, <c>false</c>.</value>
			public bool IsLeftChild
			{
				// The cast to object forces a reference comparison, so a node is recognised by
				// identity and not by value.
				get { return Parent != null && (object) Parent.Left == this; }
			}
			/// <summary>
			/// Gets a value indicating whether this instance is right child.
			/// </summary>
			/// <value>
			/// 	<c>true</c> if this instance is right child; otherwise, <c>false</c>.
			/// </value>
			public bool IsRightChild
			{
				get { return Parent != null && (object) Parent.Right == this; }
			}
			/// <summary>
			/// Gets or sets the left.
			/// </summary>
			/// <value>The left.</value>
			public AvlTreeNode Left { get; set; }
			/// <summary>
			/// Gets the height of the left child.
			/// </summary>
			/// <value>The height of the left.</value>
			public int LeftHeight
			{
				get
				{
					if (Left != null)
					{
						return Left.Height;
					}
					else
					{
						return 0;
					}
				}
			}
			/// <summary>
			/// Gets or sets the parent.
			/// </summary>
			/// <value>The parent.</value>
			public AvlTreeNode Parent { get; set; }
			/// <summary>
			/// Gets or sets the right.
			/// </summary>
			/// <value>The right.</value>
			public AvlTreeNode Right { get; set; }
			/// <summary>
			/// Gets the height of the right child.
			/// </summary>
			/// <value>The height of the right.</value>
			public int RightHeight
			{
				get
				{
					if (Right != null)
					{
						return Right.Height;
					}
					else
					{
						return 0;
					}
				}
			}
			/// <summary>
			/// Gets or sets the tree.
			/// </summary>
			/// <value>The tree.</value>
			public AvlTree<T> Tree { get; set; }
			/// <summary>
			/// Gets the value.
			/// </summary>
			/// <value>The value.</value>
			public T Value { get; private set; }

			/// <summary>
			/// Recalculates this instance.
			/// </summary>
			public void Recalc()
			{
				// Height counts nodes, so a leaf is 1 and a missing child counts as 0. This keeps
				// Height in step with LeftHeight and RightHeight.
				if (Left != null)
				{
					if (Right != null)
					{
						Height = 1 + Math.Max(Left.Height, Right.Height);
					}
					else
					{
						Height = 1 + Left.Height;
					}
				}
				else if (Right != null)
				{
					Height = 1 + Right.Height;
				}
				else
				{
					Height = 1;
				}
			}
			#endregion
		}

		public enum TraversalMode
		{
			InOrder,
			PreOrder,
			PostOrder,
		}

		#region Variables and Properties
		/// <summary>
		/// Stays null until Initialize picks a default. Every ordering decision in the tree goes
		/// through this delegate.
		/// </summary>
		private Comparison<T> _comparer = null;

		public TraversalMode TraversalOrder { get; set; }

		private AvlTreeNode _head = null;

		private int _size;

		// These are required objects that pertain to IDisposable
		private bool _tIsDisposable;
		#endregion

		#region Constructors/Destructor
		/// <summary>
		/// Creates a new tree with the specified comparist.
		/// </summary>
		public AvlTree(Comparison<T> comparer)
		{
			_comparer = comparer;
			Initialize();
		}

		/// <summary>
		/// Creates a new tree with the specified comparist.
		/// </summary>
		public AvlTree(IComparer<T> comparer)
		{
			_comparer = new Comparison<T>(comparer.Compare);
			Initialize();
		}

		/// <summary>
		/// Creates a new tree using the default comparison for T.
		/// </summary>
		public AvlTree()
		{
			Initialize();
		}

		#region IDisposable Members

		/// <summary>
		/// Finalizer for this Tree
		/// </summary>
		~AvlTree()
		{
			// This is only used to dispose of the contained data types
			// that may need implemented Dispose calls.  And is only
			// expected to be called if any of the contained data types
			// require Disposing.
			Dispose(false);
		}

		#endregion
		#endregion

		#region Node Structure Methods
		public void AddNode(INode inNode)
		{
			// The node is reset so that links left over from an earlier tree cannot leak into this
			// one.
			var addNode = (AvlTreeNode) inNode;

			addNode.Tree = this;
			addNode.Left = null;
			addNode.Right = null;
			addNode.Height = 1;

			if (_head == null)
			{
				_head = addNode;
				addNode.Parent = null;
				addNode.Height = 1;
			}
			else
			{
				AvlTreeNode currNode = _head;
				while (true)
				{
					// Equal values (comparison 0) go to the right. Duplicates are therefore kept,
					// and each one lands after the existing equal values in in-order.
					int comparison = _comparer(addNode.Value, currNode.Value);
					if (comparison < 0)
					{
						if (currNode.Left == null)
						{
							currNode.Left = addNode;
							addNode.Parent = currNode;
							break;
						}
						currNode = currNode.Left;
					}
					else
					{
						if (currNode.Right == null)
						{
							currNode.Right = addNode;
							addNode.Parent = currNode;
							break;
						}
						currNode = currNode.Right;
					}
				}
				// Retraces from the new node's parent up toward the root. It stops at the first
				// ancestor whose height did not change, because nothing above that point can have
				// changed either.
				for (AvlTreeNode n = addNode.Parent; n != null; n = n.Parent)
				{
					int h = n.Height;

					// We don't care if we have a 1, we're
					// off by one, so <= 2 is the correct
					// test.
					int balance = GetBalance(n);
					// Balance is right height minus left height. A value from -1 to 1 is allowed;
					// 2 or -2 needs a rotation.
					if (balance <= -2 || balance >= 2)
					{
						BalanceAt(n, balance);
					}
					else
					{
						n.Recalc();
					}
					// After a rotation the subtree usually regains its height from before the
					// insert, which ends the retrace.
					if (n.Height == h)
					{
						break;
					}
				}
			}
			// The count is raised only after the node is linked. RemoveNodeInternal relies on
			// Count still including the node being removed.
			++_size;
		}

		/// <summary>
		/// Builds a balanced tree from the list.
		/// </summary>
		public void AddRange(IEnumerable<T> tList)
		{
			// Items are inserted one at a time in the given order. Balance comes from the
			// per-insert rotations, not from any bulk construction.
			foreach (var t in tList)
			{
				Add(t);
			}
		}

		/// <summary>
		/// Gets the minimum object in the tree.
		/// </summary>
		public INode First()
		{
			// The minimum is the leftmost node. _head must not be null here, so the tree must not
			// be empty.
			AvlTreeNode currNode = _head;
			while (currNode.HasLeft)
			{
				currNode = currNode.Left;
			}

			return currNode;
		}

		public INode Find(T value)
		{
			return FindFrom(_head, value);
		}

		private AvlTreeNode FindFrom(AvlTreeNode currNode, T value)
		{
			while (currNode != null)
			{
				// Equals is tried before the comparer. A node counts as a match only if Equals
				// agrees, even when the comparer returns 0.
				if (currNode.Value.Equals(value))
				{
					return currNode;
				}
				
				// Rotations can move equal values to either side, so on a tie the left subtree is
				// searched as well before going right.
				int comparison = _comparer(value, currNode.Value);
				if (comparison == 0)
				{
					AvlTreeNode leftMatch = FindFrom(currNode.Left, value);
					if (leftMatch != null)
					{
						return leftMatch;
					}
				}
				bool testLeft = comparison < 0;
				if (testLeft)
				{
					currNode = currNode.Left;
				}
				else
				{
					currNode = currNode.Right;
				}
			}
			return null;
		}

		public T LowerBound(T value)
		{
			AvlTreeNode currNode = _head;
			AvlTreeNode retNode = null;
			while (currNode != null)
			{
				int comparison = _comparer(value, currNode.Value);
				if (comparison == 0)
				{
					return currNode.Value;
				}
				
				if (comparison < 0)
				{
					retNode = currNode;
					currNode = currNode.Left;
				}
				else
				{
					currNode = currNode.Right;
				}
			}
			return retNode == null ? default(T) : retNode.Value;
		}

		public bool RemoveNode(INode removeNodeIn)
		{
			var removeNode = (AvlTreeNode) removeNodeIn;

			// Rejects null, nodes that belong to another tree or are already detached, and calls
			// on an empty tree.
			if (removeNode == null || removeNode.Tree != this ||
			    _head == null)
			{
				return false;
			}
			
			// With one node, only the head itself can be removed.
			if (_size ==1 && removeNode != _head)
			{
				return false;
			}

			// Must run before _size is decremented, because RemoveNodeInternal tests Count == 1
			// for the single-node case.
			RemoveNodeInternal(removeNode);
			--_size;

			// The removed node is fully detached and its Tree is cleared. Passing it to RemoveNode
			// again returns false.
			removeNode.Parent = null;
			removeNode.Left = null;
			removeNode.Right = null;
			removeNode.Tree = null;
			removeNode.Height = 1;
			return true;
		}
		#endregion

		#region Private Methods
		private void BalanceAt(AvlTreeNode node, int balance)
		{
			// A right-heavy node whose right child leans left (-1) needs a double rotation, right
			// at the child and then left at the node. A single left rotation would leave it
			// unbalanced the other way.
			if (balance > 1)
			{
				int rightBalance = GetBalance(node.Right);
				if (rightBalance == 1 || rightBalance == 0)
				{
					RotateLeft(node);
				}
				else if (rightBalance == -1)
				{
					RotateRight(node.Right);
					RotateLeft(node);
				}
			}
			else if (balance < -1)
			{
				// Mirror case: a left-heavy node whose left child leans right (+1) is rotated left
				// at the child first.
				int leftBalance = GetBalance(node.Left);
				if (leftBalance == 1)
				{
					RotateLeft(node.Left);
					RotateRight(node);
				}
				else if (leftBalance == -1 || leftBalance == 0)
				{
					RotateRight(node);
				}
			}
		}

		private int GetBalance(AvlTreeNode root)
		{
			return root.RightHeight - root.LeftHeight;
		}

		private void Initialize()
		{
			_head = null;
			Type t = typeof (T);
				
            // Create an 'automatic' delegate function for the
			// comparison object, if the T structure implements
			// IComparable or inherits from IComparable.  If
			// these do not succeed, use the Default Comparer
			// for the object.
			if (_comparer == null)
			{
				// Preference order is IComparable<T>, then non-generic IComparable, then
				// Comparer<T>.Default. A comparer passed to a constructor always wins.
				if (typeof (IComparable<T>).IsAssignableFrom(t))
				{
					_comparer = (x, y) => ((IComparable<T>) x).CompareTo(y);
				}
				else if (typeof (IComparable).IsAssignableFrom(t))
				{
					_comparer = (x, y) => ((IComparable) x).CompareTo(y);
				}
				else
				{
					_comparer = Comparer<T>.Default.Compare;
				}
			}

			// If the stored type does not derive from IDisposable, we'd
			// like to make sure that the Dispose pattern is suppressed,
			// so as to not affect performance.
			_tIsDisposable = typeof(IDisposable).IsAssignableFrom(t);
			// When T cannot be disposed, the finalizer has nothing to do, so it is removed from
			// the finalization queue.
			if (!_tIsDisposable)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void RemoveNodeInternal(AvlTreeNode removeNode)
		{
			// parent marks where rebalancing starts. The two-child promotion branches may move it
			// to the promoted node.
			AvlTreeNode parent = removeNode.Parent;

			// If removeNode is the only object (i.e., root) in the tree
			if (Count == 1)
			{
				_head = null;
			}
			// If removeNode is a leaf node
			else if (removeNode.IsLeaf)
			{
				if (removeNode.IsLeftChild)
				{
					removeNode.Parent.Left = null;
				}
				else 
				{
					removeNode.Parent.Right = null;
				}
			}
			// If removeNode has a single child
			else if (removeNode.ChildCount == 1)
			{
				// has left child
				if (removeNode.HasLeft)
				{
					removeNode.Left.Parent = removeNode.Parent;
					if (removeNode == _head)
					{
						_head = removeNode.Left;
					}
					else if (removeNode.IsLeftChild)
					{
						removeNode.Parent.Left = removeNode.Left;
					}
					else if (removeNode.IsRightChild)
					{
						removeNode.Parent.Right = removeNode.Left;
					}
				}
				// has right child
				else
				{
					removeNode.Right.Parent = removeNode.Parent;
					if (removeNode == _head)
					{
						_head = removeNode.Right;
					}
					else if (removeNode.IsLeftChild)
					{
						removeNode.Parent.Left = removeNode.Right;
					}
					else if (removeNode.IsRightChild)
					{
						removeNode.Parent.Right = removeNode.Right;
					}
				}
			}
			// removeNode has two children
			// if removeNode's left-child has no right-children, promote it instead
			else if (!removeNode.Left.HasRight)
			{
				AvlTreeNode temp = removeNode.Left;
				if (removeNode == _head)
				{
					_head = temp;
				}
				else if (removeNode.IsLeftChild)
				{
					removeNode.Parent.Left = temp;
				}
				else if (removeNode.IsRightChild)
				{
					removeNode.Parent.Right = temp;
				}
				temp.Parent = removeNode.Parent;
				// The promoted left child had no right subtree, so it can adopt removeNode's whole
				// right subtree without breaking the ordering.
				temp.Right = removeNode.Right;
				temp.Right.Parent = temp;

				// If the height changed, re-balance from the promoted node
				if (temp.Height != (1 + Math.Max(temp.LeftHeight, temp.RightHeight)))
				{
					parent = temp;
				}
			}
			// if removeNode's right-child has no left-children, promote it instead
			else if (!removeNode.Right.HasLeft)
			{
				AvlTreeNode temp = removeNode.Right;
				if (removeNode == _head)
				{
					_head = temp;
				}
				else if (removeNode.IsLeftChild)
				{
					removeNode.Parent.Left = temp;
				}
				else if (removeNode.IsRightChild)
				{
					removeNode.Parent.Right = temp;
				}
				temp.Parent = removeNode.Parent;
				// Mirror of the left case: the promoted right child had no left subtree, so it
				// adopts removeNode's left subtree.
				temp.Left = removeNode.Left;
				removeNode.Left.Parent = temp;

				// If the height changed, re-balance from the promoted node
				if (temp.Height != (1 + Math.Max(temp.LeftHeight, temp.RightHeight)))
				{
					parent = temp;
				}
			}
			// If removeNode has a two children, find its successor.  We'll take a look both at its predecessor and successor to see which subtree is highest.
			else
			{
				// Find the predecessor of the tree.
				// Remove the predecessor of the tree.
				AvlTreeNode substituteNode;
				// The substitute is taken from the taller side, either the predecessor or the
				// successor, which limits how much the heights shift.
				if (removeNode.LeftHeight > removeNode.RightHeight)
				{
					substituteNode = removeNode.Left;
					while (substituteNode.HasRight)
					{
						substituteNode = substituteNode.Right;
					}
				}
				else
				{
					substituteNode = removeNode.Right;
					while (substituteNode.HasLeft)
					{
						substituteNode = substituteNode.Left;
					}
				}
				// The recursive call unlinks the substitute from its current position and
				// rebalances that path, before it takes removeNode's place.
				RemoveNodeInternal(substituteNode);

				// Promote that node
				substituteNode.Parent = removeNode.Parent;
				substituteNode.Left = removeNode.Left;
				substituteNode.Left.Parent = substituteNode;
				substituteNode.Right = removeNode.Right;
				substituteNode.Right.Parent = substituteNode;
				// The substitute inherits removeNode's height because it now occupies the same
				// position with the same children.
				substituteNode.Height = removeNode.Height;
				if (removeNode == _head)
				{
					_head = substituteNode;
				}
				else if (removeNode.IsLeftChild)
				{
					removeNode.Parent.Left = substituteNode;
				}
				else if (removeNode.IsRightChild)
				{
					removeNode.Parent.Right = substituteNode;
				}
			}

			// Walks up to the root. It stops early once a node keeps its previous height.
			while (parent != null)
			{
				int height = parent.Height;
				int balance = GetBalance(parent);
				if (balance <= -2 || balance >= 2)
				{
					BalanceAt(parent, balance);
					// After BalanceAt, this node has become a child of the rotated subtree's new
					// root. Moving up one level checks that new root's height.
					parent = parent.Parent;
					if (parent == null) break;
				}
				else
				{
					parent.Recalc();
				}
				if (parent.Height == height)
					break;
				parent = parent.Parent;
			}
		}

		private void RotateLeft(AvlTreeNode root)
		{
			if (root == null)
			{
				return;
			}
			
			// 3 cases
			// o = root
			// a = root.Right
			// b = root.Right.Left
			//
			//    o                   a
			//     \                 / \
			//      a     ===>      o   .
			//     / \               \
			//    b   .               b
			//
			//
			// After
			// Left Subtree has height of o.Height+1
			// Right Subtree has height of a.Height
			// Height decreased by 1.
			//
			//
			//  o                     a
			//   \                   / \
			//    a                 o   c
			//   / \     ===>        \
			//  b   .                b
			//   \
			//    c
			//
			// After
			// Height unchanged.
			//
			//
			// o                          a
			//  \                        / \
			//   a                      o   .
			//    \        ===>         \
			//     .                    b
			//    /
			//   b
			//
			// After
			// Left subtree has height of o.Height+1
			// Right subtree has height of a.Height
			// Height increased by 1.

			AvlTreeNode newRoot = root.Right;
			if (newRoot == null)
			{
				return;
			}
			
			// Cache original pointers
			AvlTreeNode parent = root.Parent;
			// Cached before root.Parent is overwritten. After that point IsLeftChild would report
			// on the new parent.
			bool isLeftChild = root.IsLeftChild;

			// Set moving things around.
			root.Right = newRoot.Left;
			// Recompute height
			root.Height = 1 + Math.Max(root.LeftHeight, root.RightHeight);


			if (newRoot.Left != null)
			{
				newRoot.Left.Parent = root;
			}

			newRoot.Left = root;

			// Recompute height
			newRoot.Height = 1 + Math.Max(newRoot.LeftHeight, newRoot.RightHeight);

			root.Parent = newRoot;
			newRoot.Parent = parent;
			if (_head == root)
			{
				_head = newRoot;
			}

			// A root with no parent is never a left child, so parent is non-null in this branch.
			// The null check in the else branch covers the root being the tree head.
			if (isLeftChild)
			{
				parent.Left = newRoot;
			}
			else
			{
				if (parent != null)
				{
					parent.Right = newRoot;
				}
			}
		}

		private void RotateRight(AvlTreeNode root)
		{
			if (root == null)
			{
				return;
			}
			
			// 3 cases
			// o = root
			// a = root.Left
			// b = root.Left.Right
			//
			//      o             a
			//     /             / \
			//    a     ===>    .   o
			//   / \               /
			//  .  b              b
			//
			//
			// After
			// Left Subtree has height of o.Height+1
			// Right Subtree has height of a.Height
			// Height decreased by 1.
			//
			//
			//    o             a
			//   /             / \
			//  a       ===>  c   o
			//   \                 \
			//    b                 b
			//   /
			//  c
			//
			// After
			// Height unchanged.
			//
			//
			//     o          a
			//    /          / \
			//   a          .   o
			//  /   ===>        /
			// .               b
			//  \
			//   b
			//
			// After
			// Left subtree has height of o.Height+1
			// Right subtree has height of a.Height
			// Height increased by 1.

			AvlTreeNode newRoot = root.Left;
			if (newRoot == null)
			{
				return;
			}

			// Cache original pointers
			AvlTreeNode parent = root.Parent;
			// Cached for the same reason as in RotateLeft: it must be read before Parent changes.
			bool isLeftChild = root.IsLeftChild;

			// Set moving things around.
			root.Left = newRoot.Right;
			// Recompute height
			root.Height = 1 + Math.Max(root.LeftHeight, root.RightHeight);


			if (newRoot.Right != null)
			{
				newRoot.Right.Parent = root;
			}
			newRoot.Right = root;
			// Recompute height
			newRoot.Height = 1 + Math.Max(newRoot.LeftHeight, newRoot.RightHeight);


			root.Parent = newRoot;
			newRoot.Parent = parent;
			if (_head == root)
			{
				_head = newRoot;
			}


			if (isLeftChild)
			{
				parent.Left = newRoot;
			}
			else
			{
				if (parent != null)
				{
					parent.Right = newRoot;
				}
			}
		}
		#endregion

		#region IEnumerable<T> Members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (var node in GetNodeEnumerator())
			{
				yield return node.Value;
			}
		}

		/// <summary>
		/// The traversal order is read when this is called. Changing TraversalOrder later does not
		/// affect an enumeration already obtained.
		/// </summary>
		public IEnumerable<INode> GetNodeEnumerator()
		{
			switch (TraversalOrder)
			{
				case TraversalMode.InOrder:
					return GetInOrderNodeEnumerator(_head);
				case TraversalMode.PreOrder:
					return GetPreOrderNodeEnumerator(_head);
				case TraversalMode.PostOrder:
					return GetPostOrderNodeEnumerator(_head);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private IEnumerable<AvlTreeNode> GetInOrderNodeEnumerator(AvlTreeNode curNode)
		{
			// The explicit stack holds at most one path from root to leaf, which is O(log n) for a
			// balanced tree.
			var stack = new Stack<AvlTreeNode>();
			while (curNode != null || stack.Count > 0)
			{
				while (curNode != null)
				{
					stack.Push(curNode);
					curNode = curNode.Left;
				}
				if (stack.Count > 0)
				{
					curNode = stack.Pop();
					yield return curNode;
					curNode = curNode.Right;
				}
			}
		}

		private IEnumerable<AvlTreeNode> GetPreOrderNodeEnumerator(AvlTreeNode curNode)
		{
			// The right child is pushed before descending left, so the whole left subtree is
			// visited before the right one.
			var stack = new Stack<AvlTreeNode>();
			while (curNode != null || stack.Count > 0)
			{
				if (curNode == null)
				{
					curNode = stack.Pop();
				}
				yield return curNode;
				if (curNode.Right != null)
				{
					stack.Push(curNode.Right);
				}
				curNode = curNode.Left;
			}
		}

		private IEnumerable<AvlTreeNode> GetPostOrderNodeEnumerator(AvlTreeNode curNode)
		{
			var stack = new Stack<AvlTreeNode>();

			while (curNode != null || stack.Count > 0)
			{
				while (curNode != null)
				{
					stack.Push(curNode);
					curNode = curNode.Left;
				}

				if (stack.Count > 0)
				{
					curNode = stack.Pop();
					yield return curNode;
					curNode = curNode.Right;
				}
			}
		}
		#endregion

		#region ICollection<T> Members
		public void Add(T item)
		{
			var newNode = new AvlTreeNode(this, item);
			AddNode(newNode);
		}

		public void Clear()
		{
			_head = null;
			_size = 0;
		}

		public bool Contains(T item)
		{
			return (Find(item) != null);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			// A negative index is treated as 0. Items that do not fit into the array are dropped
			// silently rather than raising an error.
			int index = Math.Max(arrayIndex, 0);
			foreach (T item in this)
			{
				if (index >= array.Length)
					break;
				array[index++] = item;
			}
		}

		public bool Remove(T item)
		{
			var foundNode = Find(item);
			// Find returns null when the item is absent. RemoveNode then returns false.
			return RemoveNode(foundNode);
		}
		#endregion

		#region ICollection<T> Properties
		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get { return _size; }
		}

		/// <summary>
		/// Determines if this ICollection generic is read only, no, it is not.
		/// </summary>
		/// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region IDisposable Members

		private void Dispose(Boolean isDisposing)
		{
			// If any of the contained data types are disposable 
			if (_tIsDisposable)
			{
				// Use full resource release
				if (isDisposing)
				{
					// Enumerate the list, and call
					// Dispose upon all the objects.
					foreach (var treeNode in new List<AvlTreeNode>(GetPostOrderNodeEnumerator(_head)))
					{
						RemoveNode(treeNode);
						((IDisposable) treeNode.Value).Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Releases all resources used by the list and its contained items, the
		/// list will be cleared, and will also suppress the Finalizer.
		/// </summary>
		public void Dispose()
		{
			// Clear all the items first
			Dispose(true /* use full release */);

			// We can suppress the Finalizer
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Abstractions
		/// <summary>
		/// Marks a Node on an AVL tree.
		/// </summary>
		public interface INode
		{
			/// <summary>
			/// Gets the value.
			/// </summary>
			/// <value>The value.</value>
			T Value { get; }
		}
		#endregion
	}
}
