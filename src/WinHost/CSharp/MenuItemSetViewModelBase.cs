using System;
using System.Linq;
using Input = System.Windows.Input;

namespace WinHost.CSharp
{
	/// <summary>
	///  Base class for the viewmodel for an assortment of menus or commands.
	/// </summary>
	public abstract class MenuItemSetViewModelBase : ViewModelBase
	{
		// Your viewModel references values from properties in the model.  If some of
		// those property values change, you need to let ViewModelBase know which C#
		// properties to invalidate.  Here are names for the changed model properties
		// that the viewmodel uses:

		// Global properties:
		public const string PROP_ISDIRTY = "IsDirty";
		/// <summary>
		/// Like IsDirty, ItemCount is listed under global properties rather than under any panel
		/// area.
		/// </summary>
		public const string PROP_ITEMCOUNT = "ItemCount";

		// Multi-selection description:
		public const string PROP_DESCRIPTION = "Description";

		// General properties:
		public const string PROP_DETAILSENABLED = "DetailsEnabled";
		/// <summary>
		/// DetailsEnabled and DetailsOpacity are listed together, so the enabled state and the
		/// faded look can be raised as a pair.
		/// </summary>
		public const string PROP_DETAILSOPACITY = "DetailsOpacity";
		public const string PROP_SELECTHINTVISIBILITY = "SelectHintVisibility";
		public const string PROP_TYPEDESCRIPTION = "TypeDescription";
		public const string PROP_SOURCEDESCRIPTION = "SourceDescription";
		public const string PROP_REVERTVIS = "RevertVis";

		// Internal name area:
		public const string PROP_INTERNALNAMEVIS = "InternalNameVis";
		public const string PROP_ISCUSTOMCOMMAND = "IsCustomCommand";
		public const string PROP_INTERNALNAME = "InternalName";

		// Caption area:
		public const string PROP_CAPTIONVIS = "CaptionVis";
		public const string PROP_CAPTION = "Caption";
		/// <summary>
		/// The caption's localization button takes both its border brush and its thickness from
		/// these two names, so change them together.
		/// </summary>
		public const string PROP_CAPLOCBTNBORDERBRUSH = "CapLocBtnBorderBrush";
		public const string PROP_CAPLOCBTNBORDERTHICKNESS = "CapLocBtnBorderThickness";

		// Tooltip area:
		public const string PROP_TIPVIS = "TipVis";
		public const string PROP_TIP = "Tip";
		/// <summary>
		/// These tooltip names mirror the caption group above, name for name.
		/// </summary>
		public const string PROP_TIPLOCBTNBORDERBRUSH = "TipLocBtnBorderBrush";
		public const string PROP_TIPLOCBTNBORDERTHICKNESS = "TipLocBtnBorderThickness";

		// Hidden area:
		public const string PROP_ISITEMHIDDEN = "IsItemHidden";

		// Action to take area:
		public const string PROP_ACTIONGROUPVIS = "ActionGroupVis";
		/// <summary>
		/// These three names back the Action radio buttons. After OnActionButtonChecked updates the
		/// model, the buttons are set again from the new state, so raise all three.
		/// </summary>
		public const string PROP_ISACTIONBUILTIN = "IsActionBuiltin";
		public const string PROP_ISACTIONJSLFILE = "IsActionJSLFile";
		public const string PROP_ISACTIONEMBEDDEDJSL = "IsActionEmbeddedJSL";
		/// <summary>
		/// A change of Action kind resets the model values behind these fields, such as a blank JSL
		/// file. Their names must be raised as well, or the old text stays on screen.
		/// </summary>
		public const string PROP_BUILTINCOMMANDID = "BuiltInCommandID";
		public const string PROP_JSLFILE = "JSLFile";
		public const string PROP_ISACTIONUSESADDINENABLED = "IsActionUsesAddinEnabled";
		public const string PROP_ACTIONUSESADDINHOME = "ActionUsesAddinHome";
		public const string PROP_ISACTIONSELECTEDADDINENABLED = "IsActionSelectedAddinEnabled";
		public const string PROP_ACTIONSELECTEDADDIN = "ActionSelectedAddin";
		public const string PROP_EMBEDDEDJSL = "EmbeddedJSL";
		public const string PROP_ISACTIONUSESLOCALNAMESENABLED = "IsActionUsesLocalNamesEnabled";
		public const string PROP_ACTIONUSESLOCALNAMES = "ActionUsesLocalNames";

		// Icon area:
		public const string PROP_ICONGROUPVIS = "IconGroupVis";
		/// <summary>
		/// These are the three Icon radio buttons. Changing the kind resets BuiltInIconID or
		/// IconFile to its default, so those names and IconPreviewSource need raising too.
		/// </summary>
		public const string PROP_ISICONBUILTIN = "IsIconBuiltin";
		public const string PROP_ISICONFILE = "IsIconFile";
		public const string PROP_ISICONNONE = "IsIconNone";
		public const string PROP_BUILTINICONID = "BuiltInIconID";
		public const string PROP_ICONFILE = "IconFile";
		public const string PROP_ISICONUSESADDINENABLED = "IsIconUsesAddinEnabled";
		public const string PROP_ICONUSESADDINHOME = "IconUsesAddinHome";
		public const string PROP_ISICONSELECTEDADDINENABLED = "IsIconSelectedAddinEnabled";
		public const string PROP_ICONSELECTEDADDIN = "IconSelectedAddin";
		public const string PROP_ICONPREVIEWSOURCE = "IconPreviewSource";

		// Shortcut area:
		public const string PROP_SHORTCUTGROUPVIS = "ShortcutGroupVis";
		/// <summary>
		/// The shortcut group's names follow the list of current shortcuts, the selection in it,
		/// and the entry for a new shortcut.
		/// </summary>
		public const string PROP_CURRENTSHORTCUTS = "CurrentShortcuts";
		public const string PROP_SELECTEDCURRENTSHORTCUT = "SelectedCurrentShortcut";
		public const string PROP_NEWSHORTCUT = "NewShortcut";
		public const string PROP_CURRENTLYASSIGNEDTO = "CurrentlyAssignedTo";
		public const string PROP_CANCHANGESHORTCUT = "CanChangeShortcut";
		public const string PROP_ISRESERVEDSHORTCUT = "IsReservedShortcut";

		#region Constructors, Disposal

		/// <summary>
		///  Creates a view model.
		/// </summary>
		protected MenuItemSetViewModelBase() {
		}

		#endregion

		#region Delegate event handlers

		/// <summary>
		///  Called (through the .NET DLL delegate) when the user toggles one of the
		///  three Action radio buttons to switch this menu or command to execute
		///  a different kind of action.
		///  
		///  As soon as the user checks a different button, we make another
		///  model call to change the model data to the correct model values. This
		///  greatly simplifies our code (doesn't require more model or view state) but
		///  changes behavior a little: specifically, if the user switches from "Built-in
		///  command" to "Run JSL file" and then back, we reset the JSL file to its default
		///  (blank) value rather than remember what's in the edit box before changing modes.
		///  
		///  On the other hand, this lets us simply set the radio buttons again based on
		///  the new model state after the operation, including cases where it is clear
		///  the operation should fail: e.g. switching to the "custom command" operation
		///  on some item already using the "JSL file" Action. The buttons don't have to
		///  redisplay as the wrong value long enough to be seen, and we don't need more
		///  model or view state to work around the problem.
		/// </summary>
		public abstract void OnActionButtonChecked(int buttonID);

		/// <summary>
		///  Called (through the .NET DLL delegate) when the user toggles one of the three
		///  Icon radio buttons to switch this menu or command to display a different kind of icon.
		///  
		///  As soon as the user checks a different button, we make another model call to change
		///  the model data to the correct model values. This greatly simplifies our Commands code
		///  (doesn't require more model or view state) but changes behavior a little. If this
		///  menu or command is changed to Built-in icon, the dialog resets the Built-in icon ID to the
		///  default value (no icon). If the menu or command is changed to Image file, the dialog
		///  resets the Image file name to its default value (no file name).
		///  
		///  On the other hand, this lets us simply set the radio buttons again based on
		///  the new model state after the operation, including cases where it is clear
		///  the operation should fail: e.g. switching to the "custom command" operation
		///  on some item already using the "JSL file" Action. The buttons don't have to
		///  redisplay as the wrong value long enough to be seen, and we don't need more
		///  model or view state to work around the problem.
		/// </summary>
		public abstract void OnIconButtonChecked(int buttonID);

		#endregion
	}
}
