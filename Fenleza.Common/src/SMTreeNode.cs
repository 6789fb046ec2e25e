using System;
using System.Collections;

namespace Fenleza.Common
{
	/// <summary>
	/// A node of an SMTree, linked to its parent by ID; a parent ID of -1 names no parent.
	/// </summary>
	public class SMTreeNode
	{
		public int ID;
		public int Parent;

		private ArrayList _Childs = new ArrayList();
		public ArrayList Childs
		{
			get { return _Childs; }
		}

		public bool IsLeaf
		{
			get { return _Childs.Count == 0; }
		}

		public SMTreeNode(int AnID, int AParent)
		{
			ID = AnID;
			Parent = AParent;
		}

		/// <summary>
		/// A child already held is not added again.
		/// </summary>
		public void AddChild(SMTreeNode AChild)
		{
			if (!_Childs.Contains(AChild))
			{
				_Childs.Add(AChild);
			}
		}
	}
}
