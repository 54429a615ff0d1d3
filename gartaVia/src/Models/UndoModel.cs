using gartaVia.Views;

namespace gartaVia.Models
{
    /// <summary>
    /// 可撤回的操作模型，保存可撤消操作的信息
    /// </summary>
    public abstract class UndoModel
    {
        /// <summary>
        /// 撤回后，执行的操作，用于撤回
        /// </summary>
        public abstract void Undo();
        
        /// <summary>
        /// 超时后，执行的操作，用于确定数据的更改
        /// </summary>
        public abstract void Finished();

        /// <summary>
        /// Protected, so only subclasses create undo entries.
        /// </summary>
        protected UndoModel()
        {
            
        }
    }
}
