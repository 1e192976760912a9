namespace Utils { }
