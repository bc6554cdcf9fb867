/*
 * Maps a ClosingOrderStates row that stores an order's closing events as JSON text. The private
 * column property and the public ClosingEvents property keep the JSON string and the list in step,
 * because each setter rebuilds the other field.
 */
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
  [Table(Name = "ClosingOrderStates")]
  public class ClosingOrderStateEntityItem
  {
    private List<ExtendedPosEvent> eventsList;
    private string eventsListInternal;

    [Column(IsPrimaryKey = true, CanBeNull = false)]
    public System.Guid BraratroOrderId { get; set; }

    [Column(
      Name = "EventsList",
      DbType = "NText",
      UpdateCheck = UpdateCheck.Never,
      CanBeNull = true)]
    private string EventsListInternal
    {
      get
      {
        return eventsListInternal;
      }
      set
      {
        eventsListInternal = value;
        // Blank JSON reads back as a null list, so a null list written through ClosingEvents,
        // which is stored as an empty string, comes back as null.
        eventsList = string.IsNullOrWhiteSpace(eventsListInternal) ? null : JsonConvert.DeserializeObject<List<ExtendedPosEvent>>(value);
      }
    }

    public List<ExtendedPosEvent> ClosingEvents
    {
      get
      {
        return eventsList;
      }
      set
      {
        eventsList = value;
        // Only assigning this property refreshes the JSON; changing the list in place leaves the
        // stored text as it was.
        eventsListInternal = eventsList != null ? JsonConvert.SerializeObject(eventsList) : string.Empty;
      }
    }

    public ClosingOrderStateEntityItem()
    {
    }

    public ClosingOrderStateEntityItem(System.Guid braratroOrderId, List<ExtendedPosEvent> closingEvents)
    {
      BraratroOrderId = braratroOrderId;
      ClosingEvents = closingEvents;
    }
  }
}
