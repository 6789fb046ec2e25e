/*
 * StrDbf is a string held under a maximum length, and any longer value is cut to fit. SMTree
 * indexes nodes by ID and links each added node under its parent when that parent is already
 * indexed; otherwise the node is kept as a root.
 */
using System.Collections;


namespace Fenleza.Common
{
	#region StrDbf
	public class StrDbf
	{
		private string _Val;
		public string Val
		{
			get { return _Val; }
			set
			{
				// A length of -1 means unset, so the first value assigned fixes the cap at its own
				// length. For example, setting "abcd" makes the cap 4, and a later "abcdef" is cut
				// to "abcd".
				if (_Length < 0)
				{
					_Length = value.Length;
				}

				if (value.Length <= _Length)
				{
					_Val = value;
				}
				else
				{
					_Val = value.Substring(0, _Length);
				}
			}
		}

		private int _Length;
		public int Length
		{
			get { return _Length; }
			set
			{
				_Length = value;
				// Lowering the cap trims the stored value at once; raising it leaves the value as
				// it is.
				if (_Val.Length > value)
				{
					_Val = _Val.Substring(0, value);
				}
			}
		}
		#region Constructors
		public StrDbf()
		{
			_Val = "";
			_Length = -1;
		}

		public StrDbf(string str)
		{
			// A null string gives an empty value with the length left unset.
			if (str == null)
			{
				_Val = "";
				_Length = -1;
			}
			else
			{
				_Val = str;
				_Length = str.Length;
			}
		}

		public StrDbf(int ALength)
		{
			_Val = "";
			_Length = ALength;
		}

		/// <summary>
		/// str must not be null. A length of -1 leaves the length unset, as Clone passes it on.
		/// </summary>
		public StrDbf(string str, int ALength)
		{
			if (ALength >= 0 && str.Length > ALength)
			{
				_Val = str.Substring(0, ALength);
			}
			else
			{
				_Val = str;
			}
			_Length = ALength;
		}


		public static implicit operator string(StrDbf x)
		{
			return x._Val;
		}

		/// <summary>
		/// A converted string gets a cap equal to its own length.
		/// </summary>
		public static implicit operator StrDbf(string x)
		{
			return new StrDbf(x);
		}

		#endregion

		#region Misc methods

		public StrDbf Clone()
		{
			return new StrDbf(_Val, _Length);
		}

		public override string ToString()
		{
			return _Val + " (" + _Length + ")";
		}


		#endregion Misc methods
	}
	#endregion

	#region SMTree
	public class SMTree
	{
		private Hashtable Roots;
		private Hashtable AllNodes;

		#region SMTree properties
		public int RootCount
		{
			get
			{
				return Roots.Count;
			}
		}

		public int NodeCount
		{
			get
			{
				return AllNodes.Count;
			}
		}
		#endregion SMTree properties


		#region SMTree methods

		public SMTree()
		{
			Roots = new Hashtable();
			AllNodes = new Hashtable();
		}

		public void Add(SMTreeNode ANode)
		{
			// A node whose parent ID is not yet indexed becomes a root, so parents must be added
			// before their children for the links to form.
			if (AllNodes.ContainsKey(ANode.Parent))
			{
				SMTreeNode n = AllNodes[ANode.Parent] as SMTreeNode;
				n.AddChild(ANode);
				AllNodes.Add(ANode.ID, ANode);
			}
			else
			{
				Roots.Add(ANode.ID, ANode);
				AllNodes.Add(ANode.ID, ANode);
			}

			// Walks the node's existing subtree depth first so that every descendant is indexed by
			// ID; a repeated ID makes Hashtable.Add throw.
			if (!ANode.IsLeaf)
			{
				foreach (SMTreeNode n in ANode.Childs)
				{
					AddChild(n);
				}
			}
		}

		/// <summary>
		/// Expects the child's parent to be indexed already, which holds because the walk always
		/// visits a parent before its children.
		/// </summary>
		private void AddChild(SMTreeNode AChild)
		{
			SMTreeNode n = AllNodes[AChild.Parent] as SMTreeNode;
			n.AddChild(AChild);
			AllNodes.Add(AChild.ID, AChild);

			if (!AChild.IsLeaf)
			{
				foreach (SMTreeNode nn in AChild.Childs)
				{
					AddChild(nn);
				}
			}
		}

		/// <summary>
		/// The other tree's roots join this one with their subtrees.
		/// </summary>
		public void Add(SMTree ATree)
		{
			foreach (SMTreeNode n in ATree.Roots.Values)
			{
				Add(n);
			}
		}
		#endregion SMTree methods

	}
	#endregion SMTree
}
