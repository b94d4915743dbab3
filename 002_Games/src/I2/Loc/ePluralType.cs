/*
 * Six plural categories from Zero to Plural, valued 0 to 5.
 */
namespace I2.Loc
{
	public enum ePluralType
	{
		Zero,
		One,
		Two,
		Few,
		Many,
		Plural
	}
}
