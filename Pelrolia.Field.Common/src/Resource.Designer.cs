#pragma warning disable 1591

namespace Pelrolia.Field.Common {
	
	
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
		
		public Resource() {
		}
	}
}
