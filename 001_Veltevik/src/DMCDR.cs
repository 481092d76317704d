namespace Veltevik
{
	/// <summary>
	/// The DMC data record object of a DMCAPI instance; it keeps the instance whose handle it reads
	/// through.
	/// </summary>
	public class DMCDR
	{
		private DMCAPI m_pAPI;

		public DMCDR(DMCAPI api)
		{
			m_pAPI = api;
		}
	}
}
