/// <summary>
/// Animal kinds numbered 0 to 7, with -1 marking no kind.
/// </summary>
public  enum EAnimalTypes : int
{
	FrieseKoe 		= 0,
	Lakenvelder 	= 1,
	Galloway 		= 2,
	Hooglander 		= 3,
	KoniksPaard 	= 4,
	Schaap 			= 5,
	Hert 			= 6,
	Ree 			= 7,		
	
	UNDEFINED		= -1
}
