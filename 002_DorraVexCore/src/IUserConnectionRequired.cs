namespace DorraVex.Core
{
	/// <summary>
	/// Declares a type that accepts a user connection injected after construction.
	/// </summary>
	public interface IUserConnectionRequired
	{
		void SetUserConnection(UserConnection userConnection);
	}
}
