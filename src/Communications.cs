/*
 * Posts form values to a URL and copies the reply's name/value pairs onto an object's properties.
 * MiriniaCom chains the two steps: HttpPost sends the values with retries and returns the reply
 * text, then ResponseXmlToObject parses that text as XML and writes each matching value into a
 * writable string property by reflection.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Runtime.CompilerServices;

namespace ScreencastRecorder
{
	class Communications
	{
		/// <summary>
		/// Counts total attempts, not extra ones: HttpPost calls UploadValues at most 5 times and
		/// rethrows the fifth failure.
		/// </summary>
		private const int RETRYS = 5;
		#region handy communications methods.

		/// <summary>
		/// Only properties named in the reply are overwritten; the rest of obj keeps its values,
		/// and an exception from the last failed post reaches the caller.
		/// </summary>
		public static void MiriniaCom(string url, object obj, NameValueCollection values)
		{
			string s = HttpPost(url, values);
			ResponseXmlToObject(obj, s);
		}

		/// <summary>
		/// Serializes web query to an object.
		/// </summary>
		/// <param name="obj">Object to be serialized</param>
		/// <param name="wsResp">xml response</param>
		public static void ResponseXmlToObject(object obj, string wsResp)
		{
			// Only data elements directly under a root client element are visited.
			XPathNodeIterator iter = GetNameValueIter(wsResp);

			Type tp = obj.GetType();
			while (iter.MoveNext())
			{
				string propertyName = iter.Current.GetAttribute("name", "");
				string propertyValue = iter.Current.GetAttribute("value", "");

				// GetAttribute returns an empty string for a missing attribute, so entries lacking
				// either attribute are skipped, and a reply can never set a property to an empty
				// string.
				if (propertyName != string.Empty && propertyValue != string.Empty)
				{
					// try to find matching property name.
					System.Reflection.PropertyInfo pi = tp.GetProperty(propertyName);
					// GetProperty(string) finds only public properties and matches names
					// case-sensitively; properties of any type other than string are left
					// untouched.
					if (pi != null && pi.CanWrite)
					{
						//try to change property value if type is string.
						if (pi.PropertyType.ToString() == "System.String")
						{
							pi.SetValue(obj, propertyValue, null);
						}
					}
				}
			}
		}

		private static XPathNodeIterator GetNameValueIter(string s)
		{
			XmlTextReader xt=new XmlTextReader(new StringReader(s));
			// With no resolver, external resources referenced by the document are not fetched
			// while parsing.
			xt.XmlResolver = null;

			XPathDocument xdoc=new XPathDocument(xt);
			XPathNavigator xpn=xdoc.CreateNavigator();
			XPathExpression xpath=xpn.Compile("/client/data");
			XPathNodeIterator iter=xpn.Select(xpath);

			return iter;
		}

		/// <summary>
		/// Serialize response stream to an object.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="rs"></param>
		private static XPathNodeIterator GetNameValueIter(Stream rs)
		{
			XmlTextReader xt=new XmlTextReader(rs);
			xt.XmlResolver = null;

			XPathDocument xdoc=new XPathDocument(xt);
			XPathNavigator xpn=xdoc.CreateNavigator();
			XPathExpression xpath=xpn.Compile("/client/data");
			XPathNodeIterator iter=xpn.Select(xpath);

			return iter;
		}

		private static Stream HttpGet(string url, NameValueCollection values)
		{
			HttpWebRequest r = (HttpWebRequest) WebRequest.Create(url);
			WebResponse s = r.GetResponse();
			Stream rs = s.GetResponseStream();

			return rs;
		}

		private static string HttpPost(string url, NameValueCollection values)
		{
			// no null dammit!
			if (values == null)
			{
				// A null collection becomes an empty one, so the post goes out with no form
				// fields.
				values = new NameValueCollection();
			}

			WebClient wc = new WebClient();
			string ret = null;

			int count = 0;
			// Trace: failures one to four raise count to 4 and continue to the loop test; a fifth
			// failure makes count 5 and rethrows; any success breaks out with ret set.
			do
			{
				try
				{
					// The response bytes are decoded with the WebClient's Encoding setting.
					ret = wc.Encoding.GetString(wc.UploadValues(url, "POST", values));
				}
				catch (Exception e)
				{
					count++;
					if (count == RETRYS)
					{
						throw e;
					}
					continue;
				}
				break;
			} while (count < RETRYS);		
			return ret;
		}

		#endregion
	}
}
