/*
 * Wraps an ASP.NET ListControl behind ILookupList: lookup DTOs are added as list items, and the
 * current selection is read back as a new DTO.
 */
using System.Web.UI.WebControls;
using BRADADEX.DTO;

namespace BRADADEX.Web.Controls
{
    public class WebLookupList :ILookupList
    {
        public WebLookupList(ListControl underlyingList)
        {
            this.underlyingList = underlyingList;
        }

        // Fields
        ListControl underlyingList;

        #region ILookupList Members

        public void Add(ILookupDTO dto)
        {
            // ListItem takes text first, then value; duplicates are appended, not merged.
            underlyingList.Items.Add(new ListItem(dto.Text,dto.Value));           
        }

        public void Clear()
        {
            underlyingList.Items.Clear();
        }

        public ILookupDTO SelectedItem
        {
            get
            {
                ListItem item = underlyingList.SelectedItem;
                // Each read builds a fresh DTO, with value before text, the reverse of ListItem's
                // order.
                return new SimpleLookupDTO(item.Value, item.Text);                
            }
            
        }

        #endregion

    }


}
