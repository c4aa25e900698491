using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;

namespace Simple.Forms
{
	/// <summary>
	/// ILForm的窗口元素的绘制类
	/// </summary>
	public abstract class ILFormRenderer
	{
		//事件缓存
		private static readonly object EventRenderDcFormBackground = new object(),
										EventRenderDcFormBorder = new object(),
										EventRenderDcFormCaption = new object(),
										EventRenderDcFormControlBox = new object();
		//事件存储对象
		private EventHandlerList _events;
		
		/// <summary>
		/// 初始化ILForm的窗口元素的绘制类
		/// </summary>
		protected ILFormRenderer()
		{

		}

		/// <summary>
		/// 当窗体被绘制时，创建窗体合适的窗体区域
		/// </summary>
		/// <param name="form"></param>
		/// <returns></returns>
		public abstract Region CreateRegion(ILForm form);
		/// <summary>
		/// 窗体创建完成时，执行的初始化工作
		/// </summary>
		/// <param name="form"></param>
		public abstract void InitDcForm(ILForm form);
		/// <summary>
		/// 重写此方法来绘制窗口背景图片
		/// </summary>
		/// <param name="e"></param>
		protected abstract void OnRenderDcFormBackground(ILFormBackgroundRenderEventArgs e);
		/// <summary>
		/// 重写此方法绘制带特殊样式的边框
		/// </summary>
		/// <param name="e"></param>
		protected abstract void OnRenderDcFormBorder(ILFormBorderRenderEventArgs e);
		/// <summary>
		/// 重写此方法绘制标题栏
		/// </summary>
		/// <param name="e"></param>
		protected abstract void OnRenderDcFormCaption(ILFormCaptionRenderEventArgs e);
		/// <summary>
		/// 重写此方法绘制控制框
		/// </summary>
		/// <param name="e"></param>
		protected abstract void OnRenderDcFormControlBox(ILFormControlBoxRenderEventArgs e);

		/// <summary>
		/// 添加一个事件处理程序
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		[UIPermission(SecurityAction.Demand, Window = UIPermissionWindow.AllWindows)]
		protected void AddHandler(Object key, System.Delegate value)
		{
			// Events is created on first use, so adding a handler is always the first thing to
			// allocate the list.
			this.Events.AddHandler(key, value);
		}
		/// <summary>
		/// 绘制窗体背景
		/// </summary>
		/// <param name="e"></param>
		public void DrawDcFormBackground(ILFormBackgroundRenderEventArgs e)
		{
			//调用重绘方法
			OnRenderDcFormBackground(e);
			//调用RenderDcFormBackground事件
			DcFormBackgroundRenderEventHandler handler = Events[EventRenderDcFormBackground] as DcFormBackgroundRenderEventHandler;
			// The subclass's own drawing runs before subscribers, so handlers paint on top of it.
			// Reversing the order would let the base drawing cover handler output.
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// 绘制窗体边框
		/// </summary>
		/// <param name="e"></param>
		public void DrawDcFormBorder(ILFormBorderRenderEventArgs e)
		{
			//调用重绘方法
			OnRenderDcFormBorder(e);
			//调用RenderDcFormBorder事件
			DcFormBorderRenderEventHandler handler = Events[EventRenderDcFormBorder] as DcFormBorderRenderEventHandler;
			// The same order applies here: the overridden border is drawn first, then any attached
			// handlers.
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// 绘制窗体标题
		/// </summary>
		/// <param name="e"></param>
		public void DrawDcFormCaption(ILFormCaptionRenderEventArgs e)
		{
			//调用重绘方法
			OnRenderDcFormCaption(e);
			//调用RenderDcFormCaption事件
			DcFormCaptionRenderEventHandler handler = Events[EventRenderDcFormCaption] as DcFormCaptionRenderEventHandler;
			// Handlers are looked up at draw time, so a handler added or removed between paints
			// takes effect on the next call.
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// 绘制窗体控制框
		/// </summary>
		/// <param name="e"></param>
		public void DrawDcFormControlBox(ILFormControlBoxRenderEventArgs e)
		{
			//调用重绘方法
			OnRenderDcFormControlBox(e);
			//调用RenderDcFormControlBox事件
			DcFormControlBoxRenderEventHandler handler = Events[EventRenderDcFormControlBox] as DcFormControlBoxRenderEventHandler;
			// If no handler was ever added, the lookup returns null and only the overridden
			// drawing runs.
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// 移除指定的关键字的处理程序项
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		[UIPermission(SecurityAction.Demand, Window = UIPermissionWindow.AllWindows)]
		protected void RemoveHandler(Object key, System.Delegate value)
		{
			// Removing a handler that was never added leaves the list unchanged, but reading
			// Events still creates the list if it did not exist yet.
			this.Events.RemoveHandler(key, value);
		}

		/// <summary>
		/// 关联到对象的事件处理程序项列表
		/// </summary>
		protected EventHandlerList Events
		{
			get
			{
				// The list is created lazily, so renderers that never take subscribers allocate
				// nothing. This is not thread-safe, which suits the single UI-thread use of
				// Windows Forms.
				if (this._events == null)
				{
					this._events = new EventHandlerList();
				}
				return this._events;
			}
		}

		/// <summary>
		/// 绘制窗体背景事件
		/// </summary>
		public event DcFormBackgroundRenderEventHandler RenderDcFormBackground
		{
			add
			{
				// Each event is stored under its own static key object, so one EventHandlerList
				// can hold all four events without any collision between them.
				this.AddHandler(EventRenderDcFormBackground, value);
			}
			remove
			{
				this.RemoveHandler(EventRenderDcFormBackground, value);
			}
		}
		/// <summary>
		/// 绘制窗体边框
		/// </summary>
		public event DcFormBorderRenderEventHandler RenderDcFormBorder
		{
			add
			{
				this.AddHandler(EventRenderDcFormBorder, value);
			}
			remove
			{
				this.RemoveHandler(EventRenderDcFormBorder, value);
			}
		}
		/// <summary>
		/// 绘制窗体标题
		/// </summary>
		public event DcFormCaptionRenderEventHandler RenderDcFormCaption
		{
			add
			{
				this.AddHandler(EventRenderDcFormCaption, value);
			}
			remove
			{
				this.RemoveHandler(EventRenderDcFormCaption, value);
			}
		}
		/// <summary>
		/// 绘制窗体控制框
		/// </summary>
		public event DcFormControlBoxRenderEventHandler RenderDcFormControlBox
		{
			add
			{
				this.AddHandler(EventRenderDcFormControlBox, value);
			}
			remove
			{
				this.RemoveHandler(EventRenderDcFormControlBox, value);
			}
		}
	}
}
