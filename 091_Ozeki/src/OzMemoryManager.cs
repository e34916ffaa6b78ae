/*
 * Keeps a profile of live objects. RegisterObject wraps each object in a WeakReference and records
 * its type name and an optional label, so the registry itself does not keep the object alive.
 * Registration, the periodic sweep and both reports lock the shared References dictionary. The two
 * reports count or list only entries whose target is still alive, and the sweep removes the dead
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
  /// <summary>
  /// One registry entry: T holds the object's type name, Info an optional label and Ref the weak
  /// reference to the object.
  /// </summary>
  public class OzMemoryObject
  {
    public string T;
    public string Info;
    public WeakReference Ref;

    public override string ToString()
    {
      if (string.IsNullOrEmpty(Info))
      {
        return T;
      }
      return T + " (" + Info + ")";
    }
  }
  
  public static class OzMemoryManager
  {
    /// <summary>
    /// Entries are keyed by the WeakReference instance that RegisterObject returns, so UpdateObject
    /// needs that same instance.
    /// </summary>
    public static Dictionary<WeakReference, OzMemoryObject> References = new Dictionary<WeakReference, OzMemoryObject>();
    /// <summary>
    /// OzManagedItem's constructor reads this to decide whether to register itself, and the first
    /// GetLiveObjectCountByType call switches it on.
    /// </summary>
    public static bool Enabled = false;
    
    public static WeakReference RegisterObject(object o, string info = null)
    {
      var wref = new WeakReference(o);
      OzMemoryObject new_ref = new OzMemoryObject(){T=o.GetType().Name, Info=info, Ref=wref};

      bool doCleanup = false;
      lock (References)
      {
        References.Add(wref, new_ref);
        // The old counter value is compared. The 5002nd registration sees 5001, which is over
        // 5000, so it triggers a sweep and resets the count.
        if (cleanupCounter++ > 5000)
        {
          doCleanup = true;
          cleanupCounter = 0;
        }
      }
      // The sweep runs after the lock is released because cleanup takes the same lock itself.
      if (doCleanup)
      {
        cleanup();
      }
      return wref;
    }

    public static void UpdateObject(WeakReference w, string info)
    {
      // A reference with no entry, such as one the sweep already removed, is ignored.
      if (!References.ContainsKey(w))
      {
        return;
      }
      lock (References)
      {
        References[w].Info = info;
      }
    }

    private static int cleanupCounter = 0;
    private static void cleanup()
    {
      lock (References)
      {
        // The keys are copied to a list first, because removing from a Dictionary while
        // enumerating it throws.
        foreach (var c in References.Keys.ToList())
        {
          if (!c.IsAlive)
          {
            References.Remove(c);
          }
        }
      }
    }
    
    public static string GetLiveObjectCountByType()
    {
      var aggregation = new Dictionary<string, int>();
      //perform aggregation over the actually alive objects
      lock (References)
      {
        foreach (var entry in References)
        {
          if (!entry.Key.IsAlive)
          {
            continue;
          }
          if (aggregation.ContainsKey(entry.Value.T))
          {
            aggregation[entry.Value.T] = aggregation[entry.Value.T] + 1;
          }
          else
          {
            aggregation.Add(entry.Value.T, 1);
          }
        }
      }
      //order descending by count
      var ordered_aggregation = from entry in aggregation
                                orderby entry.Value descending
                                select entry;
      

      StringBuilder sb = new StringBuilder();
      sb.AppendLine("Ozeki Memory Profile");
      sb.AppendLine("Taken at: " + DateTime.Now.ToString());
      sb.AppendLine("------------------------------------------");
      foreach (var entry in ordered_aggregation)
      {
        sb.AppendLine(entry.Key + ": " + entry.Value.ToString());
      }
      if (!Enabled)
      {
        // Turns profiling on as a side effect. OzManagedItem instances created before this point
        // were never registered, which is why the text asks the reader to check back later.
        Enabled = true;
        sb.AppendLine("Ozeki memory profiler is now activated. Check back in a few minutes to get results. You need to restart the service to deactivate the memory profiler.");
      }
      return sb.ToString();      
    }
    
    public static string GetLiveObjectDetails(string typeName)
    {
      List<OzMemoryObject> aggregation = new List<OzMemoryObject>();
      //perform aggregation over the actually alive objects
      lock (References)
      {
        foreach (var entry in References)
        {
          if (!entry.Key.IsAlive)
          {
            continue;
          }
          if (entry.Value.T != typeName)
          {
            continue;
          }
          aggregation.Add(entry.Value);
        }
      }
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("Ozeki Memory Profile for " + typeName);
      sb.AppendLine("Taken at: " + DateTime.Now.ToString());
      sb.AppendLine("------------------------------------------");
      int count = 1;
      foreach (var memory_object in aggregation)
      {
        string item_string = "";
        try
        {
          if (!string.IsNullOrEmpty(memory_object.Info))
          {
            item_string = memory_object.Info;
          }
          else
          {
            // An entry without a label gets the object's ToString cached into Info for later
            // reports. If the target was collected since the alive check, the exception message is
            // listed instead.
            item_string = memory_object.Info = memory_object.Ref.Target.ToString();
          }
        }
        catch (Exception ex)
        {
          item_string = ex.Message;
        }
        sb.AppendLine((count++).ToString() + ". " + item_string);
      }
      return sb.ToString();      
    }
  }
}
