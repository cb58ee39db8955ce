/*
 * Filter user settings as seen by the Outlook toolbar. The interface combines cloning, fast
 * serialization and JSON read/write contracts with toolbar commands. OutlookAdministration gives
 * the Type of the matching administration class, and that class's FilterSettings property holds an
 * instance of this interface.
 */
using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IMailFilterUserSettingsOutlookToolbar : ICloneable<IMailFilterUserSettings>, IFastSerializableObject, IJSONReadableObject, IJSONReadableObjectWithSurrogate, IJSONSerializableObject, IJSONWritableObject, IJSONWritableObjectWithSurrogate, IMailFilterUserSettings, ISettings, System.Runtime.Serialization.ISerializable
	{
		Guid ModuleGuid { get; }
		
		Type OutlookAdministration { get; }
		
		/// <summary>
		/// Handles a key/value settings set travelling in the given direction, and reports through
		/// settingsUpdated whether the settings changed.
		/// </summary>
		void ProcessToolbarCommand(ToolbarCommandDirectionEnum direction, IPluginUser user, System.Collections.Generic.Dictionary<string, string> keyValueSettings, out bool settingsUpdated);
		
		string GetConfigurationAsString();
		
		/// <summary>
		/// Write-only: callers can set this flag but cannot read it back through this interface.
		/// </summary>
		bool IsNullSettings { set; }
		
		bool FireToolbarEvents(ToolbarCommandTypeEnum actionType, object data);
	}
}
