// The tests reach the add-in's internal types (settings manager, environment, configuration).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Toolbar.Outlook.Tests")]
