 /*
  * A single compile-time constant string; callers get its value inlined when they are compiled.
  */
 namespace Valtanix.Data.Config
 {
	public static class ConfigHash
	{
        public const string HashValue = "dbe4641147b542068a0bc584ec142ef1";
	}
}
