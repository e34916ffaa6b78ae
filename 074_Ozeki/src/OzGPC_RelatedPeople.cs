/*
 * Shows business cards of the people related to one friend type ID and friend ID, ordered by
 * Relavance with the highest first. The constructor walks the query result with a single
 * enumerator. getNextSix takes up to six cards per page, in two rows of three. While more people
 * remain, further pages go into a simple paging component; a result that fits on one page is added
 * directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_RelatedPeople : OzGPC_List
    {
        string _friendTypeID;
        string _friendID;
        public OzGPC_RelatedPeople(string friendTypeID, string friendID)
        {
            _friendID = friendID;
            _friendTypeID = friendTypeID;

            setup();

            var relatedPeople = GetRelatedPeople();

            // List<T>.Enumerator is a struct, so it is passed by ref; a copy would not keep the
            // position between pages.
            var enzumerator = relatedPeople.GetEnumerator();
            var gpc0 = getNextSix(ref enzumerator, out bool isMore);
            if (!isMore)
            {
                this.Add(gpc0);
                return;
            }
            OzGPC_PagingSimple paging = new OzGPC_PagingSimple();
            paging.Add(gpc0);

            while (isMore)
            {
                var gpc = getNextSix(ref enzumerator, out isMore);
                paging.Add(gpc);
            }

            this.Add<OzGPC_PagingSimple>(paging);
        }

        private OzGPC getNextSix(ref List<OzPersonRelationship>.Enumerator relatedPeople, out bool more)
        {
            OzGPC_List list = new OzGPC_List();

            OzGPC_List topList = new OzGPC_List();
            topList.Orientation = OzListItemType.Horizontal;
            topList.CSS.Box.Display = BoxDisplay.Block;
            topList.CSSUpdate();
            list.Add<OzGPC_List>(topList);
            OzGPC_List vl = new OzGPC_List();
            vl.Orientation = OzListItemType.Horizontal;
            topList.Add<OzGPC_List>(vl);
            int cnt = 0;
            // On the first page Current is still null, so MoveNext loads the first item. On later
            // pages Current already holds the item found by the last MoveNext of the previous
            // page.
            more = relatedPeople.Current != null || relatedPeople.MoveNext();

            // & does not short-circuit, so cnt always increments. With seven people, page one adds
            // six and its last MoveNext finds the seventh, so more stays true; page two adds that
            // one and stops.
            while (cnt++ < 6 & more)
            {
                var gpc = createCard(relatedPeople.Current);
                vl.Add(gpc);
                more = relatedPeople.MoveNext();
                if (cnt == 3)
                {
                    vl = new OzGPC_List();
                    vl.Orientation = OzListItemType.Horizontal;
                    topList.Add<OzGPC_List>(vl);
                }
            }

            return list;
        }

        private void setup()
        {
            this.AjaxRefreshMode = OzAjaxRefreshMode.Full;
            this.Orientation = OzListItemType.Vertical;
        }

        OzGPC createCard(OzPersonRelationship person)
        {
            var card = person.GetBusinessCard();
            card.CSSUpdate();
            return card;
        }

        public List<OzPersonRelationship> GetRelatedPeople()
        {
            return OzPersonRelationshipManager.Instance.Select().
                Where(x => x.FriendTypeID == _friendTypeID && x.FriendID == _friendID).
                OrderByDescending(x => x.Relavance).
                Query();
        }
    }
}
