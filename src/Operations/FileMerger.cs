using System;
using System.IO;

namespace GrapeCity.Installers.Ultimate.Operations
{
	/// <summary>
	/// Joins the rest of a resumed download (its .resume file) to the part fetched before it.
	/// </summary>
	class FileMerger
	{
		public event EventHandler FilesMerged;

		/// <summary>
		/// Appends resumeFile to orgFile, deletes resumeFile, then raises FilesMerged.
		/// </summary>
		internal void MergeFiles(string orgFile, string resumeFile)
		{
			using (var org = new FileStream(orgFile, FileMode.Append, FileAccess.Write))
			using (var resume = File.OpenRead(resumeFile))
			{
				resume.CopyTo(org);
			}
			File.Delete(resumeFile);

			if (FilesMerged != null)
			{
				FilesMerged(this, EventArgs.Empty);
			}
		}
	}
}
