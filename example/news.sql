create table news (id int, title varchar(50));
insert into news values (1, '第一条新闻'), (2, '第二条新闻'), (3, '第三条新闻'), (4, '第四条新闻'),
	(5, '第五条新闻'), (6, '第六条新闻'), (7, '第七条新闻');
