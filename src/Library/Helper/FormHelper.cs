/*
 * Queries and manipulates the Windows Forms windows of the running application through
 * Application.OpenForms: finding the form that holds a control, hiding, showing, invalidating or
 * closing forms, testing the type, visibility and state of a form, and centring one form over
 * another. Methods that change forms while iterating first copy the matches into a list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Library.Helper
{
    public static class FormHelper
    {
        /// <summary>
        /// 获得所在的父窗体
        /// </summary>
        /// <param name="ctl"></param>
        /// <returns></returns>
        public static Form? GetParentForm(this Control? ctl)
        {
            // Walks up the Parent chain; a Form passed in is returned itself, and a control with
            // no Form ancestor gives null.
            while (ctl != null && ctl is not Form)
            {
                ctl = ctl.Parent;
            }
            return ctl as Form;
        }

        /// <summary>
        /// 隐藏当前应用程序的所有窗口
        /// </summary>
        /// <param name="left">参考窗口</param>
        public static void HideAllFormButThis(Form left)
        {
            var formList = new List<Form>();

            foreach (Form form in Application.OpenForms)
            {
                if (form != left) //记住：所有除自已以外的窗口都需要隐藏(不能在枚举集合内修改)
                {
                    formList.Add(form);
                }
            }

            foreach (Form form in formList)
            {
                form.Visible = false;
            }
        }

        public static void ShowAllHidenForm()
        {
            // Shows every open form, including forms hidden by code other than HideAllFormButThis.
            foreach (Form form in Application.OpenForms)
            {
                form.Visible = true;
            }
        }

        /// <summary>
        /// 使所有打开的窗体以及它的控件都重绘，刷新界面
        /// </summary>
        public static void RefreshAllFormAndControls()
        {
            foreach (Form form in Application.OpenForms)
            {
                form.Invalidate();//窗体重绘

                // Only direct child controls are invalidated; controls nested inside containers
                // are not visited.
                foreach (Control ctl in form.Controls)
                {
                    ctl.Invalidate();//控件重绘
                }
            }
        }

        /// <summary>
        /// 将除指定窗体外的所有应用程序窗体都关闭
        /// </summary>
        /// <param name="left">参考窗口</param>
        public static void CloseAllFormButThis(Form left)
        {
            // Closing a form removes it from Application.OpenForms, so the forms are collected
            // first and closed outside the enumeration.
            var formList = new List<Form>();

            foreach (Form form in Application.OpenForms)
            {
                if (form != left)
                {
                    formList.Add(form);
                }
            }

            foreach (Form form in formList)
            {
                form.Close();
            }
        }

        /// <summary>
        /// 取某特窗体是否已经显示。通过窗体类型判定
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsThisTypeFormShowing(Type type)
        {
            foreach (Form form in Application.OpenForms)
            {
                // The type must match exactly: a subclass of the given type does not count, and a
                // hidden but open form does.
                if (form.GetType() == type)
                {
                    return true;
                }
            }

            return false;
        }

        public static List<Form> GetThisTypeForm(Type type)
        {
            var list = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                if (form.GetType() == type)
                {
                    list.Add(form);
                }
            }

            return list;
        }

        /// <summary>
        /// 检查窗口是否显示
        /// </summary>
        /// <returns></returns>
        public static bool IsFormShowing(Form form)
        {
            if (form == null)
            {
                return false;
            }

            return form.Visible;
        }

        /// <summary>
        /// 判断窗体是否已最小化
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public static bool IsFormMinimized(Form form)
        {
            if (form == null)
            {
                return false;
            }

            return form.WindowState == FormWindowState.Minimized;
        }

        /// <summary>
        /// 判断是否showDialog状态
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public static bool IsFormShowingDialog(Form form)
        {
            var status = false;
            if (form == null)
            {
                return false;
            }

            if (!form.IsDisposed)
            {
                // Invoke runs the check on the form's UI thread and blocks until it finishes.
                // CanFocus is false when the form is disabled or hidden, as for an owner disabled
                // while a modal dialog is open, so such a form reports true.
                form.Invoke(new Action(() =>
                {
                    status = !form.CanFocus;
                }));
            }

            return status;
        }

        /// <summary>
        /// 移动窗体子窗体的位置以父窗体为中心对齐（在父窗体对话框显示之前调用）
        /// </summary>
        /// <param name="formChild">子窗体</param>
        /// <param name="formFather">父窗体</param>
        public static void MoveWindowToCenter(Form formChild, Form formFather)
        {
            //(正上)窗体位置
            formChild.StartPosition = FormStartPosition.Manual;
            // Centre over centre: a parent at (100, 100) sized 800 by 600 and a child sized 200 by
            // 100 give (100 + 400 - 100, 100 + 300 - 50) = (400, 350).
            var locationX = formFather.Location.X + (formFather.Width / 2) - (formChild.Width / 2);
            var locationY = formFather.Location.Y + (formFather.Height / 2) - (formChild.Height / 2);
            formChild.Location = new Point(locationX, locationY);
        }

        /// <summary>
        /// 图标对话框显示窗体移动到主窗体中间
        /// </summary>
        /// <param name="form"></param>
        public static void MoveToOwnerCenter(Form form)
        {
            Form formChild = form;
            //获得父窗体
            Form formFather = form.Owner;

            //(正上)窗体位置
            formChild.StartPosition = FormStartPosition.Manual;
            // form.Owner must be set; a form without an owner makes these lines throw
            // NullReferenceException.
            var locationX = formFather.Location.X + (formFather.Width / 2) - (formChild.Width / 2);
            var locationY = formFather.Location.Y + (formFather.Height / 2) - (formChild.Height / 2);
            formChild.Location = new Point(locationX, locationY);
        }

    }
}
