using System;

using ZenbeFen.Tracer;

namespace CyleNor
{
	/// <summary>
	/// Interface defining the function for the PAC Resource.
	/// </summary>
	public interface IPacResource
	{
		/// <summary>
		/// True only once a non-null component resource has been assigned.
		/// </summary>
		bool IsUsable { get;}

		/// <summary>
		/// The method assigns the component resource to an up to now empty PAC
		/// ressource container.
		/// </summary>
		bool SetResourceManager(ICompResource pCompResource);
	}


	/// <summary>
	/// Every ICompResource lookup forwards to the resource given to SetResourceManager and returns
	/// null while none is set, so callers cannot tell an unset resource from a null result.
	/// </summary>
	public class PacResource: IPacResource, ICompResource
	{
		private CWBaseDTM _DTMModule = null;

		private ICompResource _CompResource = null;

		//--------------------------------------------------
		public PacResource(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
		}

		//--------------------------------------------------
		protected internal virtual void Release()
		{
			// Only the DTM module is dropped; the component resource stays, so IsUsable and the
			// lookups keep working.
			_DTMModule = null;
		}

		//**************************************************
		// IPacRessource
		//--------------------------------------------------
		public bool IsUsable
		{
			get
			{
				return (_CompResource != null) ? true : false;
			}
		}

		//--------------------------------------------------
		/// <summary>
		/// The method assigns the component resource to an up to now empty PAC
		/// ressource container.
		/// </summary>
		public bool SetResourceManager(ICompResource pCompResource)
		{
			bool bRet = false;

			// A null argument returns false and keeps any resource already set; a non-null one
			// replaces the current resource, even if one is already set.
			if(pCompResource != null)
			{
				_CompResource = pCompResource;
				bRet = true;
			}

			return bRet;
		}

		//**************************************************
		// ICompResource
		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized label for the selected PAC Object.
		/// </summary>
		public string GetResourceLabel(string strObjectName)
		{
			string strResourceLabel = null;
			// The overloads without a scope always look up in the scope "GLOBAL".
			if(_CompResource != null)
				strResourceLabel = _CompResource.GetResourceLabel("GLOBAL", strObjectName);

			return strResourceLabel;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized label for the selected PAC Object.
		/// </summary>
		public string GetResourceLabel(string strScope, string strObjectName)
		{
			string strResourceLabel = null;
			if(_CompResource != null) 
				strResourceLabel = _CompResource.GetResourceLabel(strScope, strObjectName);

			return strResourceLabel;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized description for the selected PAC Object.
		/// </summary>
		public string GetResourceDescription(string strObjectName)
		{
			string strResourceDescription = null;
			if(_CompResource != null)
				strResourceDescription = _CompResource.GetResourceDescription("GLOBAL", strObjectName);

			return strResourceDescription;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized description for the selected PAC Object.
		/// </summary>
		public string GetResourceDescription(string strScope, string strObjectName)
		{
			string strResourceDescription = null;
			if(_CompResource != null)
				strResourceDescription = _CompResource.GetResourceDescription(strScope, strObjectName);

			return strResourceDescription;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized enum item for the selected PAC Object.
		/// </summary>
		public string GetResourceEnumItem(string strObjectName, uint uiIndex)
		{
			string strResourceEnumItemLabel = null;
			if(_CompResource != null)
				strResourceEnumItemLabel = _CompResource.GetResourceEnumItem("GLOBAL", strObjectName, uiIndex);

			return strResourceEnumItemLabel;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized enum item for the selected PAC Object.
		/// </summary>
		public string GetResourceEnumItem(string strScope, string strObjectName, uint uiIndex)
		{
			string strResourceEnumItemLabel = null;
			if(_CompResource != null)
				strResourceEnumItemLabel = _CompResource.GetResourceEnumItem(strScope, strObjectName, uiIndex);

			return strResourceEnumItemLabel;
		}

		//--------------------------------------------------
		/// <summary>
		/// The Get Root Menus method returns the names of the top menus
		/// defined for the given scope in the component resource.
		/// </summary>
		public string[] GetRootMenus(string strScope)
		{
			string[] strRootMenu = null;
			if(_CompResource != null)
				strRootMenu = _CompResource.GetRootMenus(strScope);

			return strRootMenu;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets all elements you need for the menu.
		/// </summary>
		public string[,] GetMenuElements(string strScope, string strMenuName)
		{
			string[,] strResources = null;
			if(_CompResource != null)
				strResources = _CompResource.GetMenuElements(strScope, strMenuName);

			return strResources;
		}

		//--------------------------------------------------
		/// <summary>
		/// The method gets the localized item identifiers from an enum.
		/// </summary>
		public int[] GetEnumItems(string strObjectName)
		{
			int[] iEnumItems = null;

			// Unlike the label, description and enum item lookups, no scope is passed here.
			if(_CompResource != null)
				iEnumItems = _CompResource.GetEnumItems(strObjectName);

			return iEnumItems;
		}
	}

}
