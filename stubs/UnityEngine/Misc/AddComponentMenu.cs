// Stand-in for UnityEngine.AddComponentMenu (Unity engine)
namespace UnityEngine
{
	public sealed class AddComponentMenu : System.Attribute
	{
		public AddComponentMenu(string menuName) { componentMenu = menuName; }

		public string componentMenu { get; private set; }
	}
}
