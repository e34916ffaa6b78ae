using System;
using System.Linq.Expressions;

namespace Ozeki
{
	/// <summary>
	/// Lists certificates. Does not list CAs by default.
	/// </summary>
	public class OzGPC_ComboBoxCertificates : OzGPC_ComboBox4ItemManager<OzCertificate>
	{
		private bool _excludeCa;
		private bool _hideHint;

		public OzGPC_ComboBoxCertificates() : this(true)
		{ }

		/// <summary>
		/// Creates certificates combobox. 
		/// </summary>
		/// <param name="excludeCA">If true will filter out items that are CA. Default: true</param>
		public OzGPC_ComboBoxCertificates(bool  excludeCA) : this(excludeCA, false)
		{ }
		
		/// <summary>
		///Creates certificates combobox. 
		/// </summary>
		/// <param name="excludeCA">If true will filter out items that are CA. Default: true</param>
		/// <param name="hideHint">If true, will hide the hint with the link and text below combobox.</param>
		/// <param name="nullOptionName">If not null and not empty will add new null option at the start with the provided string.</param>
		public OzGPC_ComboBoxCertificates(bool  excludeCA, bool hideHint, string nullOptionName = null ) : base(OzCertificateManager.Instance, "", nullOptionName)
		{

			// These fields must be set before FillOptions runs, because the default filter reads
			// _excludeCa.
			_excludeCa = excludeCA;
			_hideHint = hideHint;
			FillOptions();
		}

   
		protected override void FillOptions(Expression<Func<OzCertificate, bool>> filter = null)
		{
			if (filter == null)
			{
				// Uses equality, not exclusion. With excludeCA false, only CA certificates are
				// listed and all others are hidden.
				filter = it => it.IsCertificateAuthority == !_excludeCa;
			}
			base.FillOptions(filter);
		}

		/// <summary>
		/// Returning null takes away the create-new link from below the combobox.
		/// </summary>
		protected override OzGPC getCreateNewHyperLink()
		{
			if (_hideHint)
			{
				return null;
			}
			return base.getCreateNewHyperLink();
		}
	}
}
