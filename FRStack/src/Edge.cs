/// <summary>
/// One edge of a band (BandDefinition.LowerEdge/UpperEdge): a name and a frequency in MHz.
/// </summary>
public sealed class Edge
{
	public string Name { get; set; }

	public double Frequency { get; set; }
}
