namespace Renvaren.Controls.AdvancedList
{
	public interface IDataSource
	{
		/// <summary>
		/// Gets total number of expected items.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// When this is false, more items can be fetched with LoadDataChunk.
		/// </summary>
		bool AllDataLoaded { get; }

		DataSourceItem this[int index] { get; }

		bool LoadDataChunk(int chunkSize);
	}
}
