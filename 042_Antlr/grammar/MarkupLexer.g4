// Lexer for the markup template language read by MarkupParser.g4.
//
// The C# lexer and parser in ../src/Generated are made from these two grammars with the ANTLR tool
// 4.7.2 (Debian package antlr4), which matches the Antlr4.Runtime.Standard 4.7.2 runtime:
//   cd 042_Antlr/grammar && antlr4 -Dlanguage=CSharp -listener -o /tmp/markup MarkupLexer.g4 MarkupParser.g4
// then MarkupLexer.cs and MarkupParser.cs are copied to ../src/Generated. The listener files the
// tool also writes are not copied: src/IMarkupParserListener.cs and src/MarkupParserBaseListener.cs
// are the project's own, for the same 42 rules.
//
// What the text looks like:
//   plain text              Hello, world }          (any text without "{"; JSON objects such as
//                                                    {"a": 1} and {} stay text)
//   field                   {Price}
//   joined field values     {*Tags}  {*Tags(, )}  {*Tags()}
//   literals                {&lb} {&rb} {&n} {&rows} {&bands} {&pages}
//   offsetables             {&row} {&band+1} {&page-1}
//   now                     {&now} {&now+1:30:00} {&now-2.00:00:00}
//   names                   {&env:TEMP} {&res:Logo} {&var:Floor-2} {&prop:Display.Name} {&url:http://host/a}
//   NCalc expression        {&exp:[Price] * 2} {&exp:[&var: Speed] > 10} {&exp:"if([A] > 1, 'x', 'y')"}
//   inline if               {&iif({Status}=Open,{Name},Closed)}      (operators < = >)
//   any tag with a format   {Price:_num(0.00)} {Name:_upper} {Name:_mid(2,3)} {Name:_rex/a+/b/i}
//                           {Date:dddd, MMMM d} {&now:HH:mm}
// Keywords are matched in any letter case. A format is one of _decode _encode _htmldecode
// _htmlencode _lower _trim _upper _mid(start[,length]) _num(format) _rex/pattern[/replacement[/options]];
// anything else after the ":" is a date/time format running to the closing "}".
lexer grammar MarkupLexer;

// ---- Text and tag openers ----

JSON_OBJ_EMPTY : '{' WS_CHAR* '}' ;
JSON_OBJ_START : '{' WS_CHAR* '"' ;

OPEN_LITERAL : '{&' ( B A N D S | L B | N | P A G E S | R B | R O W S ) -> pushMode(TAG_END) ;
OPEN_OFFSETABLE : '{&' ( B A N D | P A G E | R O W ) -> pushMode(OFFSET) ;
OPEN_NOW : '{&' N O W -> pushMode(NOW_OFFSET) ;
OPEN_WORD_PAIR : '{&' ( E N V | R E S ) ':' -> pushMode(WORD_PAIR) ;
OPEN_PATH_PAIR : '{&' ( V A R | P R O P ) ':' -> pushMode(PATH_PAIR) ;
OPEN_ANY_PAIR : '{&' U R L ':' -> pushMode(ANY_PAIR) ;
OPEN_EXP_PAIR : '{&' E X P ':' -> pushMode(NCALC) ;
OPEN_IIF : '{&' I I F '(' -> pushMode(IIF) ;
OPEN_JOIN : '{*' -> pushMode(JOIN) ;
OPEN_FIELD : '{' -> pushMode(FIELD) ;

SEA_TEXT : ~'{'+ ;

fragment WS_CHAR : [ \t\r\n] ;
fragment IIF_BRACES : '{' ( ~[{}] | IIF_BRACES )* '}' ;
fragment IIF_PARENS : '(' ( ~[()] | IIF_PARENS )* ')' ;

fragment A : [aA] ; fragment B : [bB] ; fragment C : [cC] ; fragment D : [dD] ;
fragment E : [eE] ; fragment F : [fF] ; fragment G : [gG] ; fragment H : [hH] ;
fragment I : [iI] ; fragment L : [lL] ; fragment M : [mM] ; fragment N : [nN] ;
fragment O : [oO] ; fragment P : [pP] ; fragment R : [rR] ; fragment S : [sS] ;
fragment T : [tT] ; fragment U : [uU] ; fragment V : [vV] ; fragment W : [wW] ;
fragment X : [xX] ;

// ---- After a tag's value: the closing brace or a format ----

mode TAG_END;
CLOSE : '}' -> popMode ;
FORMAT_SEP : ':' -> mode(FORMAT) ;
TAG_END_WS : WS_CHAR+ -> skip ;

// ---- {Field} ----

mode FIELD;
FIELD_TEXT : ~[&:{}] ~[:{}]* ;
FIELD_CLOSE : '}' -> type(CLOSE), popMode ;
FIELD_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {*Field(join text)} ----

mode JOIN;
JOIN_FIELD_TEXT : ~[&:{}()] ~[:{}()]* ;
OPEN_JOIN_TEXT : '(' -> pushMode(JOIN_TEXT_MODE) ;
JOIN_CLOSE : '}' -> type(CLOSE), popMode ;
JOIN_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

mode JOIN_TEXT_MODE;
JOIN_TEXT : ~[)]+ ;
CLOSE_JOIN_TEXT : ')' -> popMode ;

// ---- {&row+1} {&band} {&page-1} ----

mode OFFSET;
OFFSET_OP : [+-] ;
OFFSET_VAL : [0-9]+ ;
OFFSET_WS : WS_CHAR+ -> skip ;
OFFSET_CLOSE : '}' -> type(CLOSE), popMode ;
OFFSET_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {&now+d.hh:mm:ss} ----

mode NOW_OFFSET;
NOW_OFFSET_OP : [+-] ;
NOW_OFFSET_VAL : [0-9]+ ( [.:] [0-9]+ )* ;
NOW_WS : WS_CHAR+ -> skip ;
NOW_CLOSE : '}' -> type(CLOSE), popMode ;
NOW_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {&env:word} {&res:word} ----

mode WORD_PAIR;
WORD_PAIR_VALUE : [a-zA-Z0-9_.()\-\u0080-\uFFFF]+ ;
WORD_WS : WS_CHAR+ -> skip ;
WORD_CLOSE : '}' -> type(CLOSE), popMode ;
WORD_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {&var:path} {&prop:path} ----

mode PATH_PAIR;
PATH_PAIR_VALUE : ~[:{} \t\r\n]+ ;
PATH_WS : WS_CHAR+ -> skip ;
PATH_CLOSE : '}' -> type(CLOSE), popMode ;
PATH_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {&url:any text} (a ":" followed by "/", "\" or a digit stays in the value) ----

mode ANY_PAIR;
ANY_PAIR_VALUE : ~[:{} \t\r\n] ( ~[:{}] | ':' [/\\0-9] )* ;
ANY_WS : WS_CHAR+ -> skip ;
ANY_CLOSE : '}' -> type(CLOSE), popMode ;
ANY_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {&exp:NCalc expression} ----

mode NCALC;
NCALC_NAME : '[' ~[\]]* ']' ;
NCALC_STRING : '\'' ( ~['\\] | '\\' . )* '\'' ;
NCALC_QUOTED : '"' ~["]* '"' ;
NCALC_DATE : '#' ~[#]* '#' ;
NCALC_TEXT : ~[[\]'"#:{}]+ ;
NCALC_CLOSE : '}' -> type(CLOSE), popMode ;
NCALC_FORMAT_SEP : ':' -> type(FORMAT_SEP), mode(FORMAT) ;

// ---- {&iif(left op right,true,false)} ----

mode IIF;
IIF_OP : [<=>] ;
IIF_COMMA : ',' ;
CLOSE_IIF : ')' -> mode(TAG_END) ;
IIF_TEXT : ( ~[{}()<=>,] | IIF_BRACES | IIF_PARENS )+ ;

// ---- Formats ----

mode FORMAT;
FORMAT_LITERAL : '_' ( D E C O D E | E N C O D E | H T M L D E C O D E | H T M L E N C O D E
    | L O W E R | T R I M | U P P E R ) -> mode(FORMAT_END) ;
OPEN_FORMAT_MID : '_' M I D '(' -> mode(FORMAT_MID_ARGS) ;
OPEN_FORMAT_NUM : '_' N U M '(' -> mode(FORMAT_NUM_ARGS) ;
OPEN_FORMAT_REX : '_' R E X '/' -> mode(FORMAT_REX_ARGS) ;
// A date/time format: its first character here, the rest with the closing brace in
// CLOSE_FORMAT_DATETIME.
FORMAT_DATETIME : ~[_}] -> mode(DATETIME) ;

mode DATETIME;
CLOSE_FORMAT_DATETIME : ~[}]* '}' -> popMode ;

mode FORMAT_MID_ARGS;
FORMAT_MID_ARG : [0-9]+ ;
MID_COMMA : ',' ;
MID_WS : WS_CHAR+ -> skip ;
CLOSE_FORMAT_MID : ')' -> mode(FORMAT_END) ;

mode FORMAT_NUM_ARGS;
FORMAT_NUM_TEXT : ( ~[()}] | '(' ~[()}]* ')' )+ ;
CLOSE_FORMAT_NUM : ')' -> mode(FORMAT_END) ;

mode FORMAT_REX_ARGS;
REX_TEXT : ( ~[/\\{}] | '\\' . | '{' ~[{}/]* '}' )+ ;
REX_SEP : '/' ;
REX_CLOSE : '}' -> type(CLOSE), popMode ;

mode FORMAT_END;
FORMAT_END_WS : WS_CHAR+ -> skip ;
FORMAT_END_CLOSE : '}' -> type(CLOSE), popMode ;
