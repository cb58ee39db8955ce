using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Builds a URL from a base address and its query parameters, kept in the order they were first
	/// set; names and values are URL-encoded when the URL is made.
	/// </summary>
	[ComVisible(false)]
	public sealed class QueryString
	{
		readonly string _baseUrl;
		readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Takes a URL that may already hold a query, e.g. "http://host/page?Action=Query".
		/// </summary>
		public QueryString(string url)
		{
			int startOfQueryString = url.IndexOf('?');
			if (startOfQueryString == -1)
			{
				_baseUrl = url;
				return;
			}

			_baseUrl = url.Substring(0, startOfQueryString);
			foreach (string parameter in url.Substring(startOfQueryString + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int separator = parameter.IndexOf('=');
				if (separator == -1)
				{
					SetParameter(Functions.UrlDecode(parameter), String.Empty);
				}
				else
				{
					SetParameter(Functions.UrlDecode(parameter.Substring(0, separator)), Functions.UrlDecode(parameter.Substring(separator + 1)));
				}
			}
		}

		/// <summary>
		/// Adds the parameter, or replaces the value of the one with the same name (ignoring case) in
		/// its place.
		/// </summary>
		public void SetParameter(string name, string value)
		{
			for (int i = 0; i != _parameters.Count; ++i)
			{
				if (Functions.StringCompareIgnoreCase(_parameters[i].Key, name))
				{
					_parameters[i] = new KeyValuePair<string, string>(_parameters[i].Key, value);
					return;
				}
			}

			_parameters.Add(new KeyValuePair<string, string>(name, value));
		}

		public string Make()
		{
			var url = new StringBuilder(_baseUrl, 1024);
			for (int i = 0; i != _parameters.Count; ++i)
			{
				url.Append(i == 0 ? '?' : '&');
				url.Append(HttpUtility.UrlEncode(_parameters[i].Key));
				url.Append('=');
				url.Append(HttpUtility.UrlEncode(_parameters[i].Value));
			}
			return url.ToString();
		}

		public string All
		{
			get { return Make(); }
		}
	}
}
