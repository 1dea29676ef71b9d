/*
 * Parses a page selection such as "1-3,5" into a list of page numbers no greater than nMaxPageNo,
 * or takes "All" in any case to select every page. SelectAPage answers for one page; Count and
 * getSelectedPages report the parsed list, which stays empty for "All".
 */
using System;
using System.Collections;

namespace Beldevo.Brabetra.Process
{
	public class Selector
	{
		public Selector( string strSelect, int nMaxPageNo )
		{
			m_alPages = new ArrayList();
			FillPagesArray( strSelect, nMaxPageNo );
		}

		public bool SelectedAll
		{
			get
			{
				return m_bSelectAll;
			}
		}
		
		public int Count
		{
			get
			{
				return m_alPages.Count;
			}
		}
		  
		public ArrayList getSelectedPages()
		{
			return m_alPages.GetRange( 0, m_alPages.Count );
		}

		public bool SelectAPage( int nPageNo )
		{
			return m_bSelectAll || m_alPages.Contains( nPageNo );
		}

		protected void FillPagesArray( string strSelect, int nMaxPageNo )
		{
			if ( String.Compare( strSelect, "All", true )==0 )
			{
				m_bSelectAll = true;
			}
			else
			{
				// '+' is read as a range separator, so "2+4" equals "2-4"; duplicates are skipped,
				// and int.Parse throws on non-numeric parts. Example: "1-3,5" with a maximum of 4
				// gives 1, 2, 3.
				string strBuf = strSelect.Replace( '+', '-' );
				foreach (string strRange in strBuf.Split(','))
				{
					string[] astrRange = strRange.Split('-');
					if ( astrRange.Length == 1 )
					{
						int nPageNo = int.Parse( astrRange[0] );
						if ( nPageNo <= nMaxPageNo
							&& !m_alPages.Contains( nPageNo ) )
							m_alPages.Add( nPageNo );
					}
					else
					{
						int nPageNo = int.Parse( astrRange[0] );
						int nMaxRange = int.Parse( astrRange[1] );

						while ( nPageNo <= nMaxRange )
						{
							if ( nPageNo > nMaxPageNo )
								break;
							if ( !m_alPages.Contains( nPageNo ) )
								m_alPages.Add( nPageNo );

							nPageNo++;
						}
					}
				}
			}
			return;
		}

		bool m_bSelectAll;
		ArrayList m_alPages;
	}
}
