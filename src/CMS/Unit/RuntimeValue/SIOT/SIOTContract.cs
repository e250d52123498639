namespace CMS.Unit.RuntimeValue.SIOT
{
    /// <summary>
    /// Suffixes combined with a record name to form notification channel and hash key names.
    /// </summary>
    public static class SIOTContract
    {
        /// <summary>
        /// 变量变化频道后缀 <br/>
        /// 客户端应使用此频道保存（如果save=true） 然后发送事件（server退回订阅发布由客户端后缀）<br/>
        /// 例如： <br/>
        /// "ABC_TST3:TagsChange" 保存 ABC_TST3记录 <br/>
        /// "publish:ABC_TST3:Name" 由client组织此channel <br/>
        /// </summary>
        public const string SuffixVariableChangedChannel = "TagsChange";

        /// <summary>
        /// 变量变化哈希后缀 <br/>
        /// </summary>
        public const string SuffixVariableHashKey = "KEY";
    }
}
