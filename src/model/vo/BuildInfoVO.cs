namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Version and server environment of the build, read from segment_data.
	/// </summary>
	public class BuildInfoVO
	{
		/// <summary>
		/// The three parts of the version number, as the strings segment_data gives.
		/// </summary>
		public class VersionData
		{
			public string Major { get; set; }
			public string Minor { get; set; }
			public string Build { get; set; }

			public VersionData()
			{
				Major = "0";
				Minor = "0";
				Build = "0";
			}
		}

		public VersionData VersionInfo { get; set; }
		public SERVER_ENVIRONMENT EnvironmentInfo { get; set; }

		/// <summary>
		/// A null aVersion gives version 0.0.0, so VersionInfo is never null.
		/// </summary>
		public BuildInfoVO(VersionData aVersion, SERVER_ENVIRONMENT aEnvironment)
		{
			VersionInfo = aVersion != null ? aVersion : new VersionData();
			EnvironmentInfo = aEnvironment;
		}

		/// <summary>
		/// For example "1.2.30".
		/// </summary>
		public string GetVersionString()
		{
			return VersionInfo.Major + "." + VersionInfo.Minor + "." + VersionInfo.Build;
		}
	}
}
