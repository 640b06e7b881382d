namespace Prinotix.IO { public class ItemMeta { } }
