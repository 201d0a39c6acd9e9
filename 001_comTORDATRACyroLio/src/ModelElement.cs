/*
 * Holds one model element: its IDs, material and color, a facet count, a DCM file name, its tooth
 * elements and its STL file names. The lists are reference objects, so plain struct assignment
 * shares them, while the copy constructor gives the copy its own lists. A default-initialized
 * value has null lists, so it must be built through a constructor before AddToothElement or
 * NameSubSTL are used.
 */
using System;
using System.Collections;

namespace com.TORDATRA.CyroLio
{
	internal struct ModelElement
	{
		private int				iModelElementIndex;
		private string			strModelElementID;
		private string			strMaterialID;
		private string			strColor;
		private int				iNumFacets;
		private string			strDCMFile;
		private ArrayList		alToothElements;
		private string			strNameMasterSTL;
		private ArrayList		alNameSubSTL;
		
		public ModelElement(string ModelElementID, string MaterialID, string ColorID, string DCMFile)
		{
			// Starts at -1 until set through ModelElementIndex.
			iModelElementIndex	= -1;
			strModelElementID	= ModelElementID;
			strMaterialID		= MaterialID;
			strColor			= ColorID;
			alToothElements		= new ArrayList();
			strNameMasterSTL	= "";
			alNameSubSTL		= new ArrayList();
            iNumFacets = 0;
			strDCMFile			= DCMFile;
		}

		/// <summary>
		/// Builds new lists and copies each ToothElement through its copy constructor, so adding or
		/// removing items on either side leaves the other untouched. Every item in me.ToothElements
		/// must be a ToothElement, or the foreach cast throws.
		/// </summary>
		public ModelElement(ModelElement me)
		{
			iModelElementIndex	= me.iModelElementIndex;
			strModelElementID	= me.strModelElementID;
			strMaterialID		= me.MaterialID;
			strColor			= me.strColor;
			iNumFacets			= me.iNumFacets;
			strDCMFile			= me.strDCMFile;
			strNameMasterSTL	= me.strNameMasterSTL;
			alToothElements		= new ArrayList();
			
			foreach(ToothElement te in me.ToothElements)
			{
				ToothElement newte = new ToothElement(te);
				alToothElements.Add(newte);
			}

			alNameSubSTL = new ArrayList();
			foreach(string strNameSTL in me.alNameSubSTL)
			{
				alNameSubSTL.Add(strNameSTL);
			}

		}

		public string GetModelID()
		{
			return strModelElementID;
		}


		public void AddToothElement(ToothElement te)
		{
			alToothElements.Add(te);
		}

		/// <summary>
		/// Returns the live list, so callers change the same list that AddToothElement fills.
		/// </summary>
		public ArrayList ToothElements
		{
            get { return alToothElements; }
		}
		public int ModelElementIndex
		{
			get { return iModelElementIndex; }
			set { iModelElementIndex = value; }
		}
		public int NumFacets
		{
			get { return iNumFacets; }
			set { iNumFacets = value; }
		}
		public string DCMFile
		{
			get { return strDCMFile; }
			set { strDCMFile = value; }
		}
		public string NameMasterSTL
		{
			get { return strNameMasterSTL; }
			set { strNameMasterSTL = value; }
		}
		/// <summary>
		/// Reading returns a new array copy. Writing replaces the whole contents with value, which
		/// must not be null because AddRange rejects null.
		/// </summary>
		public string[] NameSubSTL
		{
			get 
			{
				string[] Names = new string[alNameSubSTL.Count];
				alNameSubSTL.CopyTo(Names);
				return Names;
			}
			set
			{
				if (alNameSubSTL.Count>0)
				{
				alNameSubSTL.Clear();
				}
				alNameSubSTL.AddRange(value);
			}
		}

		public string MaterialID
		{
			get { return strMaterialID; }
			set { strMaterialID = value; }
		}
		public string Color
		{
			get { return strColor; }
			set { strColor = value; }
		}
	}
}
