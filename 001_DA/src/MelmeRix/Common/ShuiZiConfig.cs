namespace MelmeRix.Common.BLL
{
	/// <summary>
	/// Where the ShuiZi data classes take their connection from: the DA configuration.
	/// </summary>
	public static class ShuiZiConfig
	{
		public static string ConnectionString
		{
			get { return global::DA.AppConfig.DBConnectionString; }
		}
	}
}
