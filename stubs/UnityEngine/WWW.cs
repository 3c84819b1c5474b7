// Stand-in for the Unity engine: WWW, a real HTTP GET run on a background task.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient sClient = new HttpClient();
		readonly Task mTask;
		byte[] mBytes = new byte[0];
		Texture2D mTexture;

		public string url { get; }
		public string error { get; private set; }
		public override bool keepWaiting => !mTask.IsCompleted;
		public byte[] bytes => mBytes;
		public string text => System.Text.Encoding.UTF8.GetString(mBytes);

		public WWW(string url)
		{
			this.url = url;
			mTask = Task.Run(async () =>
			{
				try
				{
					using (var resp = await sClient.GetAsync(url))
					{
						mBytes = await resp.Content.ReadAsByteArrayAsync();
						if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
				catch (Exception e) { error = e.Message; }
			});
		}

		// A new texture from the downloaded bytes (blank 1x1 when they are no image).
		public Texture2D texture
		{
			get
			{
				if (mTexture == null)
				{
					mTexture = new Texture2D(1, 1);
					mTexture.LoadImage(mBytes);
				}
				return mTexture;
			}
		}

		public void Dispose() { }
	}
}
