using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;

namespace Fdi.Ui.DefaultUipManager
{
	/// <summary>
	/// A class wrapping UIP hosting settings.
	/// </summary>
	/// <remarks>
	/// 	<para>State of this class is immutable.</para>
	/// 	<para>Class instances are suitable for sharing.</para>
	/// </remarks>
	public class UipHostingSettings
	{
		#region Fields

		/// <summary>
		/// Default mapping used when the caller passes no mapping. The private constructor fills it
		/// for each instance, and the public constructor chains to that constructor, so the default
		/// already exists when the public body falls back to it.
		/// </summary>
		private readonly IDictionary<ProcessorArchitecture, string> _defaultUipHostApplications;

		#endregion // Fields.


		#region Constructors

		/// <summary>
		/// Runs before the public constructor body through this(), so the default mapping is ready
		/// before any argument is applied.
		/// </summary>
		private UipHostingSettings()
		{
			_defaultUipHostApplications = new Dictionary<ProcessorArchitecture, string>
			{
				{ ProcessorArchitecture.MSIL, "uFdi.UipHost.MSIL.exe" },
				{ ProcessorArchitecture.Amd64, "uFdi.UipHost.x64.exe" },
				{ ProcessorArchitecture.X86, "uFdi.UipHost.X86.exe" }
			};
		}

		/// <summary>
		/// Creates a new instance of <see cref="UipHostingSettings"/> class.
		/// </summary>
		/// <param name="uipHostApplications">
		///		<para>Mapping of UIP processor architecture onto associated UIP host application executable name.</para>
		/// 	<para>Mapping must include UIP host application executable names associated with
		///		commonly used processor architectures: MSIL, Amd64, X86.</para>
		///		<para>If <see langword="null"/> then the value is set to default:</para>
		///		<code>{
		///			{ ProcessorArchitecture.MSIL, "uFdi.UipHost.MSIL.exe" },
		///			{ ProcessorArchitecture.Amd64, "uFdi.UipHost.x64.exe" },
		///			{ ProcessorArchitecture.X86, "uFdi.UipHost.X86.exe" }
		///		}</code>
		/// </param>
		/// <param name="uipServiceHostFactory">
		///		<para>Uip Service Host Factory.</para>
		///		<para>If <see langword="null"/> then default factory <see cref="Fdi.Ui.DefaultUipManager.UipServiceHostFactory.Instance"/> is used.</para>
		/// </param>
		/// <param name="domain">
		///		<para>Domain of the user account that UIP host process (process hosting UIP) runs under.</para>
		///		<para>If <paramref name="domain"/> and <paramref name="userName"/> are not <see langword="null"/>
		///		then UIP host process is launched in context of user account specified by
		///		<paramref name="domain"/>, <paramref name="userName"/> and <paramref name="password"/>.</para>
		///		<para>If <paramref name="domain"/> and <paramref name="userName"/> are <see langword="null"/>
		///		then UIP host process is launched in context of the current user account.</para>
		/// </param>
		/// <param name="userName">
		///		<para>Name of the user account that UIP host process (process hosting UIP) runs under.</para>
		///		<para>If <paramref name="domain"/> and <paramref name="userName"/> are not <see langword="null"/>
		///		then UIP host process is launched in context of user account specified by
		///		<paramref name="domain"/>, <paramref name="userName"/> and <paramref name="password"/>.</para>
		///		<para>If <paramref name="domain"/> and <paramref name="userName"/> are <see langword="null"/>
		///		then UIP host process is launched in context of the current user account.</para>
		/// </param>
		/// <param name="password">
		///		<para>Password of the user account that UIP host process (process hosting UIP) runs under.</para>
		///		<para>Must be <see langword="null"/> or a read-only SecureString, generaly it is an empty object.</para>
		/// </param>
		/// <param name="uipHostProcessConnectTimeoutInMs">UIP host process connect to server process timeout in milliseconds.</param>
		/// <param name="uipHostApplicationUserModelId">
		///		<para>The AppUserModelID of the UIP Host Application.</para>
		///		<para>Must be an empty string by default.</para>
		///	</param>
		/// <exception cref="System.ArgumentException">
		///		'password' is not <see langword="null"/> or a read-only SecureString.
		/// </exception>
		public UipHostingSettings(
			IDictionary<ProcessorArchitecture, string> uipHostApplications = null,
			IUipServiceHostFactory uipServiceHostFactory = null,
			string domain = null, 
			string userName = null, 
			SecureString password = null,
			UInt32 uipHostProcessConnectTimeoutInMs = 45000u,
			string uipHostApplicationUserModelId = ""
		) : this()
		{
			// The caller's dictionary is kept by reference, not copied. Nothing here checks that
			// the MSIL, Amd64 and X86 entries the documentation asks for are present, so a missing
			// architecture only shows up where the mapping is looked up.
			this.UipHostApplications = uipHostApplications ?? _defaultUipHostApplications;

			this.UipServiceHostFactory = uipServiceHostFactory ?? Fdi.Ui.DefaultUipManager.UipServiceHostFactory.Instance;

			// Domain and UserName are stored independently. The documented switch to another
			// account depends on both being non-null, and a mix of one set and one null is
			// accepted here as given.
			this.Domain = domain;
			this.UserName = userName;

			// A null password is allowed. Any other SecureString must already be read-only,
			// because the instance is meant to be shared and no holder can then append to or clear
			// a read-only SecureString. The throw happens before Password is assigned, so no
			// half-built instance escapes.
			if (password != null && !password.IsReadOnly())
			{
				throw new ArgumentException("Argument 'password' must be null or a read-only SecureString.");
			}

			this.Password = password;
			// The connect-timeout parameter feeds the property named Initialize, so both names
			// refer to one value. The default 45000u is 45 seconds. The type is unsigned, so a
			// negative timeout cannot be passed, and zero is stored unchanged.
			this.UipHostProcessInitializeTimeoutInMs = uipHostProcessConnectTimeoutInMs;
			// Stored as given. Without an argument the value is the empty string, not null.
			this.UipHostApplicationUserModelId = uipHostApplicationUserModelId;
		}

		#endregion // Constructors.

		#region Properties

		/// <summary>
		/// Mapping of UIP processor architecture onto associated UIP host application executable name.
		/// </summary>
		public IDictionary<ProcessorArchitecture, string> UipHostApplications { get; }

		/// <summary>
		/// Uip Service Host Factory.
		/// </summary>
		public IUipServiceHostFactory UipServiceHostFactory { get; }

		/// <summary>
		/// Domain of the user account that UIP host process (process hosting UIP) runs under.
		/// </summary>
		/// <value>
		///		<para>If this property value and <see cref="UserName"/> property value are not <see langword="null"/>
		///		then UIP host process is launched in context of user account specified by
		///		<see cref="Domain"/>, <see cref="UserName"/> and <see cref="Password"/>.</para>
		///		<para>If this property value and <see cref="UserName"/> property value are <see langword="null"/>
		///		then UIP host process is launched in context of the current user account.</para>
		/// </value>
		public string Domain { get; }

		/// <summary>
		/// Name of the user account that UIP host process (process hosting UIP) runs under.
		/// </summary>
		/// <value>
		///		<para>If this property value and <see cref="Domain"/> property value are not <see langword="null"/>
		///		then UIP host process is launched in context of user account specified by
		///		<see cref="Domain"/>, <see cref="UserName"/> and <see cref="Password"/>.</para>
		///		<para>If this property value and <see cref="Domain"/> property value are <see langword="null"/>
		///		then UIP host process is launched in context of the current user account.</para>
		/// </value>
		public string UserName { get; }

		/// <summary>
		/// Password of the user account that UIP host process (process hosting UIP) runs under.
		/// </summary>
		/// <value>
		///		<para>Must be <see langword="null"/> or a read-only SecureString, generaly it is an empty object.</para>
		///	</value>
		public SecureString Password { get; }

		/// <summary>
		/// The AppUserModelID of the UIP Host Application.
		/// </summary>
		public string UipHostApplicationUserModelId { get; }

		/// <summary>
		/// UIP host process connect to server process timeout in milliseconds.
		/// </summary>
		public UInt32 UipHostProcessInitializeTimeoutInMs { get; }

		#endregion // Properties.

	}

}
