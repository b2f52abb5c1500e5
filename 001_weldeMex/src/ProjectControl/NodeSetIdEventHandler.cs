using weldeMex.KS;

namespace weldeMex.ProjectControl
{
	/// <summary>Raised by PointsGrid before a device or tag number changes.</summary>
	public delegate void NodeSetIdEventHandler(object sender, NodeSetIdEventArgs e);
}
