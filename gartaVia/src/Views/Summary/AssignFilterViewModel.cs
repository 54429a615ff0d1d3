/*
 * Holds a three-way assignee filter (me, other, no assignee) plus an "all" flag and converts
 * between it and a list of string tokens. The list constructor reads tokens in and GetAssignList
 * writes them out. The property setters fold an all-on or all-off choice into IsAll, which clears
 * every specific flag.
 */
namespace gartaVia.Views.Summary
{
  using System.Collections.Generic;
  using gartaVia.ViewModels;

  public class AssignFilterViewModel : BaseViewModel
  {
    private bool _isAll;
    private bool _isAssignToMe;
    private bool _isAssignToOther;
    private bool _isAssignNull;

    public AssignFilterViewModel()
    {
      this.IsAll = true;
    }


    /// <summary>
    /// Unknown tokens are ignored, and a null list throws on Contains. Example: all three tokens
    /// leave all three flags true alongside IsAll true, unlike the setters, which would clear them.
    /// An empty list gives IsAll true with no flags.
    /// </summary>
    public AssignFilterViewModel(List<string> assigns)
    {
      if (assigns.Contains("me"))
      {
        this._isAssignToMe = true;
      }

      if (assigns.Contains("other"))
      {
        this._isAssignToOther = true;
      }

      if (assigns.Contains("noassignee"))
      {
        this._isAssignNull = true;
      }

      this._isAll = (this._isAssignToMe && this._isAssignToOther && this._isAssignNull)
                    || (!this._isAssignToMe && !this._isAssignToOther && !this._isAssignNull);
    }

    public bool IsAll
    {
      get { return this._isAll; }
      set
      {
        // Turning IsAll on clears the fields directly rather than through the setters, so their
        // IsAll logic is not re-entered. Turning it off leaves the flags as they are.
        this._isAll = value;
        this.OnPropertyChanged("IsAll");
        if (value)
        {
          this._isAssignToMe = false;
          this._isAssignToOther = false;
          this._isAssignNull = false;
          this.OnPropertyChanged("IsAssignToMe");
          this.OnPropertyChanged("IsAssignToOther");
          this.OnPropertyChanged("IsAssignNull");
        }
      }
    }

    public bool IsAssignToMe
    {
      get { return this._isAssignToMe; }
      set
      {
        this._isAssignToMe = value;
        if (value)
        {
          // Example: with other and no-assignee already on, setting this true makes all three on,
          // so IsAll takes over and clears them. The early return skips this property's own
          // notification, which IsAll has already raised.
          if (this.IsAssignToOther && this.IsAssignNull)
          {
            this.IsAll = true;
            return;
          }
        }
        else
        {
          if (!this.IsAssignToOther && !this.IsAssignNull)
          {
            this.IsAll = true;
            return;
          }
        }

        // Only a mixed selection reaches here.
        this.IsAll = false;
        this.OnPropertyChanged("IsAssignToMe");
      }
    }


    public bool IsAssignToOther
    {
      get { return this._isAssignToOther; }
      set
      {
        this._isAssignToOther = value;
        if (value)
        {
          if (this.IsAssignToMe && this.IsAssignNull)
          {
            this.IsAll = true;
            return;
          }
        }
        else
        {
          if (!this.IsAssignToMe && !this.IsAssignNull)
          {
            this.IsAll = true;
            return;
          }
        }

        this.IsAll = false;
        this.OnPropertyChanged("IsAssignToOther");
      }
    }

    public bool IsAssignNull
    {
      get { return this._isAssignNull; }
      set
      {
        this._isAssignNull = value;
        if (value)
        {
          if (this.IsAssignToOther && this.IsAssignToMe)
          {
            this.IsAll = true;
            return;
          }
        }
        else
        {
          if (!this.IsAssignToOther && !this.IsAssignToMe)
          {
            this.IsAll = true;
            return;
          }
        }

        this.IsAll = false;
        this.OnPropertyChanged("IsAssignNull");
      }
    }

    public List<string> GetAssignList()
    {
      List<string> assignList = new List<string>();
      // Every "all" state, including all three flags on, yields an empty list, which the list
      // constructor reads back as IsAll. Otherwise tokens come in the fixed order me, other,
      // noassignee.
      if (this._isAll ||
          (this._isAssignToMe && this._isAssignToOther && this._isAssignNull) ||
          (!this._isAssignToMe && !this._isAssignToOther && !this._isAssignNull))
      {
        return assignList;
      }

      if (this._isAssignToMe)
      {
        assignList.Add("me");
      }

      if (this._isAssignToOther)
      {
        assignList.Add("other");
      }

      if (this._isAssignNull)
      {
        assignList.Add("noassignee");
      }

      return assignList;
    }
  }
}
