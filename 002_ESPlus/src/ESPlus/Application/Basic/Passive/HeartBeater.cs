/*
 * Sends heartbeats through IBasicOutter on the cycle of BaseCycleEngine. Initialize starts the
 * cycle only when the span is positive. Each DoDetect skips sending until the outter is
 * initialized and returns true so cycling continues.
 */
using ESBasic.Threading.Engines;
namespace ESPlus.Application.Basic.Passive
{
	/// <summary>
	/// 心跳发射器。
	/// </summary>
	public class HeartBeater:BaseCycleEngine
	{
		private IBasicOutter basicOutter;
		#region Constructors

		public HeartBeater()
		{
		}

		public HeartBeater(IBasicOutter outter,int beatSpanInSecs)
		{
			this.basicOutter = outter;
            this.DetectSpanInSecs = beatSpanInSecs;        
		}
		#endregion

		#region Public Properties
		public IBasicOutter BasicOutter
		{
			set
			{
				this.basicOutter = value ;
			}
		}
		#endregion

		#region Initialize
		public void Initialize()
		{
			// A span of zero or less leaves the engine unstarted, which disables heartbeats
			// entirely.
			if (this.DetectSpanInSecs > 0)
			{
				this.Start();
			}			
		}
		#endregion

		protected override bool DoDetect()
		{
			if (!this.basicOutter.Initialized)
			{
				return true;
			}			
			
			this.basicOutter.SendHeartBeatMessage() ;
			
			return true;
		}
		
	}
}
