/*
 * Small extension helpers that the steps chain on. They cover string formatting, argument checks
 * that throw ArgumentNullException or ArgumentException, null-passing lambdas, and a pair of Use
 * overloads that run code and then dispose an SPSite and its SPWeb.
 */
using System;
using System.IO;
using Microsoft.SharePoint;

namespace DocumentConversion.Common.Extensions
{
	/// <summary>
	/// Helpers the steps chain on. With, Return, Unless and ValOrDefault pass a null through
	/// without calling their function.
	/// </summary>
	public static class Extensions
	{
		public static string F(this string format, params object[] args)
		{
			return string.Format(format, args);
		}

		public static void ArgumentNullCheck(this object value, string name)
		{
			if (value == null) throw new ArgumentNullException(name);
		}

		public static void StringArgumentCheck(this string value, string name)
		{
			// Null is checked first, so Length is never read on a null string; "" then gives an
			// ArgumentException carrying the same parameter name.
			value.ArgumentNullCheck(name);
			if (value.Length == 0) throw new ArgumentException("Value cannot be empty.", name);
		}

		public static TResult With<T, TResult>(this T value, Func<T, TResult> func) where T : class
		{
			return value == null ? default(TResult) : func(value);
		}

		public static TResult Return<T, TResult>(this T value, Func<T, TResult> func, TResult failureValue) where T : class
		{
			return value == null ? failureValue : func(value);
		}

		public static T Unless<T>(this T value, Func<T, bool> predicate) where T : class
		{
			// Gives null when the predicate holds: with string.IsNullOrEmpty as the predicate, ""
			// becomes null while "a" comes back unchanged.
			return value == null || predicate(value) ? null : value;
		}

		public static T ValOrDefault<T>(this T value, T defaultValue) where T : class
		{
			return value ?? defaultValue;
		}

		/// <summary>Runs the action, then disposes the web and the site.</summary>
		public static void Use(this SPSite site, SPWeb web, Action<SPSite, SPWeb> action)
		{
			// Wraps the action as a function returning a dummy 0, so the single using-based
			// overload does all the disposing.
			site.Use(web, (s, w) => { action(s, w); return 0; });
		}

		public static TResult Use<TResult>(this SPSite site, SPWeb web, Func<SPSite, SPWeb, TResult> func)
		{
			// Nested using blocks close the inner one first, so web is disposed before site, and
			// both are disposed even when func throws.
			using (site)
			using (web)
				return func(site, web);
		}

		public static MemoryStream ToMemoryStream(this byte[] bytes)
		{
			return new MemoryStream(bytes);
		}
	}
}
