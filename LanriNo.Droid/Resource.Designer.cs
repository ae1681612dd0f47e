#pragma warning disable 1591

namespace LanriNo.Droid
{
	public partial class Resource
	{
		public partial class Layout
		{
			// aapt resource value: 0x7f0b0000
			public const int tabs = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int toolbar = 2131427329;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}

		public partial class Mipmap
		{
			// aapt resource value: 0x7f0d0000
			public const int icon = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int icon_foreground = 2131558401;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}

		public partial class Raw
		{
			// aapt resource value: 0x7f0f0000
			public const int alert = 2131689472;
			
			static Raw()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw()
			{
			}
		}

		public partial class Xml
		{
			// aapt resource value: 0x7f110000
			public const int image_share_filepaths = 2131820544;

			// aapt resource value: 0x7f110001
			public const int standalone_badge = 2131820545;

			// aapt resource value: 0x7f110002
			public const int standalone_badge_gravity_bottom_end = 2131820546;

			// aapt resource value: 0x7f110003
			public const int standalone_badge_gravity_bottom_start = 2131820547;

			// aapt resource value: 0x7f110004
			public const int standalone_badge_gravity_top_start = 2131820548;

			// aapt resource value: 0x7f110005
			public const int standalone_badge_offset = 2131820549;

			// aapt resource value: 0x7f110006
			public const int xamarin_essentials_fileprovider_file_paths = 2131820550;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}

		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
	}
}
#pragma warning restore 1591
