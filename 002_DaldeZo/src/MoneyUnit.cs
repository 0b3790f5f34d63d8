/// <summary>
/// Thirty-one unit names in order, N first, valued zero through thirty.
/// </summary>
public enum MoneyUnit
{
	N,
	K,
	M,
	B,
	T,
	Quad,
	Quint,
	Sext,
	Sept,
	Oct,
	Non,
	Dec,
	Und,
	Duod,
	Tred,
	Quat,
	Quind,
	Sexd,
	Septe,
	Octo,
	Nov,
	V,
	RR,
	SS,
	TT,
	UU,
	VV,
	WW,
	XX,
	YY,
	ZZ
}
