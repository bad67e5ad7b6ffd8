/*
 * Carries one accepted device to TalvoraFound handlers as it arrives.
 */
namespace Anyoung
{
	public class TalvoraFoundEventArgs
	{
		public TalvoraFoundEventArgs(TalvoraInformation information)
		{
			Talvora = information;
		}
		public TalvoraInformation Talvora { get; }
	
	}
}
