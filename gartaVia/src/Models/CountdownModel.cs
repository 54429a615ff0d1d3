using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A countdown as stored; the countdown screens read it through CountDownModel.OriginalModel.
    /// </summary>
    [Serializable]
    public class CountdownModel : BaseModel
    {
    }
}
