namespace GalvoZa.PccPlus.Core {
    public class MsPublisherMailMerge : PccPlusMailMerge {

        public MsPublisherMailMerge() { }
    }
}
