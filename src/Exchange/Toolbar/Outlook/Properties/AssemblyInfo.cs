// The tests reach the add-in's internal types (settings manager, environment, configuration).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Toolbar.Outlook.Tests")]

// The add-in's version: shown in the dialogs and sent as the update check's Lsn and with each server command.
[assembly: System.Reflection.AssemblyVersion("5.2.0.6")]
