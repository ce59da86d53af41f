using weltator.util;
using System;

namespace weltator.module.setting
{
    public abstract class BaseSetting<Model> where Model : new()
    {
        public abstract string LocalDataKey();
        /** 本地数据 */
        private Model mModel;

        public Model Load4Local()
        {
            Model model = JsonUtils.fromJson<Model>(LocalData.Get(LocalDataKey()));
            return model !=null ? model : new Model();
        }
        /** 获取 内存数据*/
        protected Model GetModel()
        {
            if (mModel == null)
            {
                mModel = Load4Local();
                if (mModel == null) Reset();
            }
            return mModel;
        }
        public virtual void Reset()
        {
            mModel = new Model();
            Save2Local();
        }

        /**
         * 仅仅就通信设备界面使用时，因为预留设备暂时不保存，回到上层界面基础上的操作设置界面还要使用
         * @param model
         */
        public virtual void SaveSomeSetting(Model model)
        {
            mModel = model;
            Save2Local();
        }

        public void Save2Local()
        {
            LocalData.PutObj(LocalDataKey(), GetModel());
        }
    }
}
