namespace colga
{
	/// <summary>
	/// 印刷
	/// </summary>
	public class printImage
	{
	}
}
